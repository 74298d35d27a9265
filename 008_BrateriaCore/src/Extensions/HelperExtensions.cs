/*
 * Enum and string helpers that read an enum member's Description attribute and parse a string into
 * an enum. Both throw instead of returning a default.
 */
using System.ComponentModel;
using System.Security.Cryptography;
using Brateria.Common.Crosscutting.Exceptions;

namespace Brateria.Core.Extensions;

public static class HelperExtensions
{
    public static string GetDescription(this Enum enumValue)
    {
        // A value that is not one named member, such as combined flags or an undefined number,
        // finds no field and throws here.
        var fi = enumValue.GetType().GetField(enumValue.ToString());

        if (fi == null)
            throw new RequiredPropertyIsNullException("field");

        var attribute = Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute)) as DescriptionAttribute;

        if (attribute != null)
            return attribute.Description;
        else
            throw new ArgumentException("Item not found.", nameof(enumValue));
    }

    public static T ToEnum<T>(this string value, bool ignoreCase = true) where T : struct
    {
        if (Enum.TryParse<T>(value, ignoreCase, out var result))
        {
            return result;
        }

        throw new ArgumentException($"Invalid value '{value}' for enum {typeof(T).Name}");
    }
}
