using System.Text.Json;

namespace Brateria.Core.Utils;

/// <summary>
/// Provides utility methods for working with JSON data.
/// </summary>
public static class JsonUtils
{
    /// <summary>
    /// Determines whether the specified string is valid JSON.
    /// </summary>
    /// <param name="jsonString">The string to check for valid JSON.</param>
    /// <returns>True if the string is valid JSON; otherwise, false.</returns>
    public static bool IsValidJson(string jsonString)
    {
        // Null, empty and whitespace-only input counts as invalid without being parsed.
        if (string.IsNullOrWhiteSpace(jsonString))
        {
            return false;
        }

        try
        {
            // Parsed only to test validity; the document is disposed at once because JsonDocument
            // holds pooled buffers.
            using (JsonDocument.Parse(jsonString))
            {
                return true;
            }
        }
        catch (JsonException)
        {
            return false;
        }
    }

    /// <summary>
    /// Determines whether the specified string is valid JSON for the specified type.
    /// </summary>
    /// <typeparam name="T">The type to check against.</typeparam>
    /// <param name="jsonString">The string to check.</param>
    /// <returns>True if the string is valid JSON for the specified type; otherwise, false.</returns>
    public static bool IsValidJson<T>(string jsonString)
    {
        if (string.IsNullOrWhiteSpace(jsonString))
        {
            return false;
        }

        try
        {
            // Only JsonException maps to false; any other exception thrown while deserializing
            // reaches the caller.
            JsonSerializer.Deserialize<T>(jsonString);
        }
        catch (JsonException)
        {
            return false;
        }

        return true;
    }
}
