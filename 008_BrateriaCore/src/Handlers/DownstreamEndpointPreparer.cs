/*
 * Fills route-template tokens such as {id} or {id:guid} in a downstream endpoint with URL-escaped
 * values that are read by reflection from the request object. It also reports whether any non-null
 * request property is left over. Only the path before '?' is scanned, and the query string is
 * reattached unchanged. Both downstream handlers call Prepare before sending, and their DELETE
 * calls use the leftover flag to decide whether to send a body.
 */
using System.Reflection;
using System.Globalization;
using System.Text.Json.Serialization;

namespace Brateria.Core.Handlers;

internal static partial class DownstreamEndpointPreparer
{
    public static PreparedDownstreamEndpoint Prepare<TRequest>(string endpoint, TRequest data) where TRequest : class
    {
        var queryStartIndex = endpoint.IndexOf('?');
        var endpointTemplate = queryStartIndex >= 0
            ? endpoint[..queryStartIndex]
            : endpoint;
        var queryString = queryStartIndex >= 0
            ? endpoint[(queryStartIndex + 1)..]
            : string.Empty;
        var tokens = RouteTokenRegex().Matches(endpointTemplate)
            .Select(match => new RouteToken(match.Groups["name"].Value, match.Value))
            .ToList();

        // With no tokens nothing is read from data, so it may be null here, and the body is
        // reported as still needed.
        if (tokens.Count == 0)
        {
            return new PreparedDownstreamEndpoint(endpoint, AllRequestDataConsumed: false);
        }

        if (data is null)
        {
            throw new InvalidOperationException(
                $"Endpoint '{endpoint}' contains route-template parameters but no request data was provided.");
        }

        var properties = GetSerializableProperties(typeof(TRequest));
        var consumedProperties = new HashSet<PropertyInfo>();
        var preparedEndpointTemplate = endpointTemplate;

        foreach (var token in tokens)
        {
            var property = FindMatchingProperty(properties, token.Name);
            if (property is null)
            {
                throw new InvalidOperationException(
                    $"Endpoint '{endpoint}' contains route-template parameter '{token.Name}', but request type '{typeof(TRequest).Name}' has no matching property.");
            }

            var value = property.GetValue(data);
            if (value is null)
            {
                throw new InvalidOperationException(
                    $"Endpoint '{endpoint}' contains route-template parameter '{token.Name}', but matching property '{property.Name}' is null.");
            }

            if (!IsScalar(property.PropertyType))
            {
                throw new InvalidOperationException(
                    $"Endpoint '{endpoint}' contains route-template parameter '{token.Name}', but matching property '{property.Name}' is not a scalar value.");
            }

            consumedProperties.Add(property);
            // Replace swaps every occurrence of the token text, so a repeated token is filled on
            // its first pass. Escaping keeps the value inside one segment, e.g. "a/b" becomes
            // "a%2Fb". Example: "users/{id:guid}?force=true" gives "users/<guid>?force=true".
            preparedEndpointTemplate = preparedEndpointTemplate.Replace(
                token.Template,
                Uri.EscapeDataString(FormatValue(value)),
                StringComparison.Ordinal);
        }

        var preparedEndpoint = string.IsNullOrEmpty(queryString)
            ? preparedEndpointTemplate
            : preparedEndpointTemplate + "?" + queryString;

        // Properties that are consumed or currently null count as used. For data {Id, Note}, a
        // null Note yields true, while a set Note yields false and the caller still sends a body.
        var allConsumed = !properties.Any(property => !consumedProperties.Contains(property) && property.GetValue(data) is not null);
        return new PreparedDownstreamEndpoint(preparedEndpoint, AllRequestDataConsumed: allConsumed);
    }

    /// <summary>
    /// Public readable instance properties, excluding indexers and any property marked JsonIgnore,
    /// whatever its condition.
    /// </summary>
    private static List<PropertyInfo> GetSerializableProperties(Type type)
    {
        return type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
            .Where(property => property.GetIndexParameters().Length == 0)
            .Where(property => property.GetMethod is not null)
            .Where(property => property.GetCustomAttribute<JsonIgnoreAttribute>() is null)
            .ToList();
    }

    private static PropertyInfo? FindMatchingProperty(List<PropertyInfo> properties, string tokenName)
    {
        // A JsonPropertyName match on any property wins over a CLR-name match. Both comparisons
        // ignore case, so {userId} finds UserId.
        return properties.FirstOrDefault(property =>
            string.Equals(property.GetCustomAttribute<JsonPropertyNameAttribute>()?.Name, tokenName, StringComparison.OrdinalIgnoreCase))
            ?? properties.FirstOrDefault(property =>
                string.Equals(property.Name, tokenName, StringComparison.OrdinalIgnoreCase));
    }

    private static bool IsScalar(Type type)
    {
        var actualType = Nullable.GetUnderlyingType(type) ?? type;
        // Nullable wrappers are unwrapped first, so int? counts, while classes, collections and
        // structs not listed are rejected.
        return actualType.IsPrimitive
            || actualType.IsEnum
            || actualType == typeof(string)
            || actualType == typeof(decimal)
            || actualType == typeof(Guid)
            || actualType == typeof(DateTime)
            || actualType == typeof(DateTimeOffset)
            || actualType == typeof(TimeSpan);
    }

    private static string FormatValue(object value)
    {
        // Invariant culture keeps output stable across machines: decimal 1.5 gives "1.5", and
        // dates use the round-trip "O" format. Values that are not IFormattable, such as strings,
        // fall back to ToString.
        return value switch
        {
            DateTime dateTime => dateTime.ToString("O", CultureInfo.InvariantCulture),
            DateTimeOffset dateTimeOffset => dateTimeOffset.ToString("O", CultureInfo.InvariantCulture),
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString() ?? string.Empty
        };
    }

    /// <summary>
    /// A token name starts with a letter or underscore. An optional ":constraint" part is matched
    /// but kept out of Name.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"\{(?<name>[A-Za-z_][A-Za-z0-9_]*)(?::[^{}]+)?\}")]
    private static partial System.Text.RegularExpressions.Regex RouteTokenRegex();

    private sealed record RouteToken(string Name, string Template);
}
