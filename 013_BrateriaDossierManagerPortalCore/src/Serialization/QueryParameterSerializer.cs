/*
 * Builds a URL query string from the properties of T that carry FromQueryAttribute, keyed by the
 * attribute's Name or else the property name. Collections produce one key=value pair per element,
 * enums are written as integers, dates use fixed invariant formats, and every value is
 * URL-encoded. The pairs are joined with ampersands, without a leading question mark.
 */
using System.Collections;
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using System.Globalization;
using System.Web;

namespace Brateria.DossierManager.Portal.Core.Serialization;

internal static class QueryParameterSerializer
{
    internal static string SerializeFromEntityWithAttribute<T>(T entity)
    {
        // Properties come from the declared type T, not the runtime type of entity, so members
        // that exist only on a subclass are ignored.
        IEnumerable<string> items =
            typeof(T)
                .GetProperties()
                .Select(p => new
                {
                    Property = p,
                    Attribute = p.GetCustomAttribute<FromQueryAttribute>()
                })
                .Where(x => x.Attribute != null)
                .SelectMany(x =>
                {
                    object? value = x.Property.GetValue(entity);
                    Type type = Nullable.GetUnderlyingType(x.Property.PropertyType) ?? x.Property.PropertyType;
 
                    // Null properties, including empty Nullable values, produce no pair at all.
                    if (value is null) 
                        return Enumerable.Empty<string>();

                    string key = x.Attribute!.Name ?? x.Property.Name;

                    if (value is IEnumerable<string> stringEnumerable)
                        return stringEnumerable.Select(v => $"{key}={HttpUtility.UrlEncode(v)}");

                    if (value is IEnumerable<Guid> guidEnumerable)
                        return guidEnumerable.Select(v => $"{key}={HttpUtility.UrlEncode(v.ToString())}");

                    if (value is IEnumerable<int> intEnumerable)
                        return intEnumerable.Select(v => $"{key}={HttpUtility.UrlEncode(v.ToString(CultureInfo.InvariantCulture))}");

                    if (value is IEnumerable<Enum> enumEnumerable)
                        return enumEnumerable.Select(v => $"{key}={HttpUtility.UrlEncode(Convert.ToInt32(v, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture))}");
                                    
                    // Branch order matters: a string is an IEnumerable of char, so this
                    // single-string test must run before the general IEnumerable branch below.
                    if (value is string single)
                        return new[] { $"{key}={HttpUtility.UrlEncode(single)}" };

                    // Catches the remaining collections; a long array [3, 5] under key ids yields
                    // ids=3&ids=5, and enum elements become their integer values.
                    if (value is IEnumerable enumerable)
                        return enumerable.Cast<object>().Select(v => $"{key}={HttpUtility.UrlEncode(v is Enum ? Convert.ToInt32(v, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) : v.ToString())}");

                    // Nullable was unwrapped into type above, so a nullable enum that holds a
                    // value also ends up here; a value of 2 is written as key=2.
                    if (type.IsEnum)
                        return new[] { $"{key}={HttpUtility.UrlEncode(Convert.ToInt32(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture))}" };

                    if (value is DateOnly d)
                        return new[] { $"{key}={HttpUtility.UrlEncode(d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))}" };

                    if (value is DateTime dt)
                        return new[] { $"{key}={HttpUtility.UrlEncode(dt.ToString("O", CultureInfo.InvariantCulture))}" };

                    if (value is DateTimeOffset dto)
                        return new[] { $"{key}={HttpUtility.UrlEncode(dto.ToString("O", CultureInfo.InvariantCulture))}" };


                    // Invariant culture keeps the output stable, so 1.5m becomes 1.5 under any
                    // server culture, and true becomes True.
                    return new[] { $"{key}={HttpUtility.UrlEncode(Convert.ToString(value, CultureInfo.InvariantCulture))}" };
                })
                .Where(item => item != null);

            return string.Join("&", items);
    }
}
