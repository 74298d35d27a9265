/*
 * Counts the documents removed from a subset and renders the Dutch message. Map stores the subset
 * name and the document count from the Seq event. GetMessageTemplate formats its count argument,
 * while the explicit Count() returns the stored count.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Brateria.Core.Logging.SeqLogEvents;

public class RemovedFromSubsetLogEvent : ILogEvent<EventEntity>
{
    public int Count { get; set; }

    public string? Subset { get; set; }
    
    public static string Message => "{User} heeft {Count} Documenten uit Subset {Subset} verwijderd.";

    public void Map(EventEntity evt)
    {
        this.Subset = evt.Properties.FirstOrDefault(p => p.Name == "SubsetName")?.Value?.ToString();
        
        // DocumentIds must be a JSON array of GUIDs. If it is missing or not an array, the count
        // is zero.
        var documentsValue = evt.Properties.FirstOrDefault(p => p.Name == "DocumentIds")?.Value as JArray;
        var documents = documentsValue?.ToObject<List<Guid>>() ?? new List<Guid>();
        this.Count = documents.Count;
    }

    public string GetMessageTemplate(int count, string userName)
    {
        // A missing name is written as bare Unknown, without braces or quotes. A present name such
        // as Q1 becomes {"Q1"}.
        var subsetName = "Unknown";
        if (this.Subset != null)
        {
            subsetName = "{\"" + this.Subset + "\"}";
        }

        return Message.Replace("{User}", "{" + userName + "}")
            .Replace("{Count}", "{" + count.ToString(CultureInfo.InvariantCulture) + "}")
            .Replace("{Subset}", subsetName);
    }

    int ILogEvent<EventEntity>.Count()
    {
        return Count;
    }
}
