/*
 * Counts the documents added to a named subset in a Seq event and renders the Dutch message for
 * it. Map stores the count and the subset name. GetMessageTemplate formats its count argument,
 * while the explicit Count() returns the stored count.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Brateria.Core.Logging.SeqLogEvents;

public class AddedToSubsetLogEvent : ILogEvent<EventEntity>
{
    private int Count { get; set; }

    private string? SubsetName { get; set; }
    private static string Message => "{User} heeft {Count} Documenten aan Subset {SubsetName} toegevoegd.";

    public string GetMessageTemplate(int count, string userName)
    {
        // A null SubsetName renders as {""}, because string concatenation treats null as empty.
        return Message
            .Replace("{User}", "{" + userName + "}")
            .Replace("{Count}", "{" + count.ToString(CultureInfo.InvariantCulture) + "}")
            .Replace("{SubsetName}", "{\"" + SubsetName + "\"}");
    }

    public void Map(EventEntity evt)
    {
        // DocumentIds must be a JSON array of GUIDs. If it is missing or not an array, the count
        // falls back to zero.
        var documentsValue = evt.Properties.FirstOrDefault(p => p.Name == "DocumentIds")?.Value as JArray;
        var documents = documentsValue?.ToObject<List<Guid>>() ?? new List<Guid>();
        this.Count = documents.Count;
        this.SubsetName = evt.Properties.FirstOrDefault(p => p.Name == "SubsetName")?.Value?.ToString();
    }

    int ILogEvent<EventEntity>.Count()
    {
        return Count;
    }
}
