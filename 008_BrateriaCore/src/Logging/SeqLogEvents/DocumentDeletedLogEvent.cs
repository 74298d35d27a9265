/*
 * Counts the documents deleted in a Seq event and renders the Dutch message. The template formats
 * its count argument, while the explicit Count() returns the mapped count.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;
using System.Globalization;

namespace Brateria.Core.Logging.SeqLogEvents;

public class DocumentDeletedLogEvent : ILogEvent<EventEntity>
{
    public static string Message => "{User} heeft {Count} Documenten verwijderd.";
    
    public int Count { get; set; }

    public void Map(EventEntity evt)
    {
        // Here DocumentIds is read as a single comma-separated string, not a JSON array. Each part
        // must parse as a GUID, or new Guid throws when Count() enumerates the lazy Select.
        var documentsRaw = (evt.Properties.FirstOrDefault(p => p.Name == "DocumentIds")?.Value as string)?.Split(",");
        var documents = documentsRaw?.Select(x => new Guid(x)) ?? new List<Guid>();
        this.Count = documents.Count();
    }

    public string GetMessageTemplate(int count, string userName)
    {
        return Message.Replace("{User}", "{" + userName + "}").Replace("{Count}", "{" + count.ToString(CultureInfo.InvariantCulture) + "}");
    }

    int ILogEvent<EventEntity>.Count()
    {
        return Count;
    }
}
