/*
 * Reads metadata attributes off enum members by reflection: the value's name selects its public
 * static field, and the attribute on that field supplies the text, either a description or a color
 * display type.
 */
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.DossierManager.Portal.Core.Attributes;
using System.ComponentModel;
using System.Reflection;

namespace Brateria.DossierManager.Portal.Core.Extensions;

public static class Extensions
{
    public static string GetDescription(this Enum enumValue)
    {
        // ToString gives a member name only for a defined single member, so an undefined or
        // combined value finds no field and throws here.
        FieldInfo? field = enumValue.GetType().GetField(enumValue.ToString())
            ?? throw new RequiredPropertyIsNullException(nameof(field));
        if (Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
        {
            return attribute.Description;
        }

        throw new ArgumentException($"Item not found.", nameof(enumValue));
    }

    public static string GetColorAttribute(this Enum enumValue)
    {
        FieldInfo field = enumValue.GetType().GetField(enumValue.ToString())
            ?? throw new ArgumentException($"Item not found.", nameof(enumValue));

        var attribute = Attribute.GetCustomAttribute(field, typeof(ColorAttribute)) as ColorAttribute;

        return attribute is null ? "Default" : attribute.DisplayType;
    }
}
