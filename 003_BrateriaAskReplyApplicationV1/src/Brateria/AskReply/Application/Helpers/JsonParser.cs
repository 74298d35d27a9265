using System.Text.Json.Nodes;

namespace Brateria.AskReply.Application.Helpers;

public static class JsonParser
{
    /// <summary>
    /// Merges two JSON objects into one: every key of <paramref name="first"/> stays as it is,
    /// keys only <paramref name="second"/> has are added, and objects under a key both have are
    /// merged the same way. Blank JSON counts as nothing; when either side is not an object, the
    /// first wins.
    /// </summary>
    public static string MergeJsonPreferFirst(string? first, string? second)
    {
        if (string.IsNullOrWhiteSpace(second))
        {
            return first ?? string.Empty;
        }

        if (string.IsNullOrWhiteSpace(first))
        {
            return second;
        }

        var firstNode = JsonNode.Parse(first);
        var secondNode = JsonNode.Parse(second);

        if (firstNode is not JsonObject firstObject || secondNode is not JsonObject secondObject)
        {
            return first;
        }

        Merge(firstObject, secondObject);

        return firstObject.ToJsonString();
    }

    private static void Merge(JsonObject target, JsonObject source)
    {
        foreach (var (key, value) in source.ToList())
        {
            if (!target.TryGetPropertyValue(key, out var existing))
            {
                target[key] = value?.DeepClone();
            }
            else if (existing is JsonObject existingObject && value is JsonObject sourceObject)
            {
                Merge(existingObject, sourceObject);
            }
        }
    }
}
