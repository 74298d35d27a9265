/*
 * Records the deleted document's id and name from each raw event and renders a singular or plural
 * deletion message with the document count.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents
{
    public class DocumentDeletedLogEvent : ILogEvent<EventEntity>
    {
        /// <summary>
        /// Overrides the default of 1, so a group's total counts collected document ids.
        /// </summary>
        public int Count() => DocumentIds.Count;
        public List<Guid> DocumentIds { get; set; } = new List<Guid>();
        public List<string> DocumentName { get; set; } = new List<string>();
        public static string MessageSingleDocument => "User {User} heeft 1 document verwijderd.";
        public static string MessageMultipleDocuments => "User {User} heeft {DocumentCount} documenten verwijderd.";

        public string GetMessageTemplate(int count, string userName)
        {
            var message = count == 1 ? MessageSingleDocument : MessageMultipleDocuments;
            message = message.Replace("{User}", "{" + userName + "}");
            // The singular text has no {DocumentCount}. For count 2 the plural text becomes "...
            // heeft {"2"} documenten verwijderd."
            message = message.Replace("{DocumentCount}", "{\"" + count + "\"}");
            return message;
        }

        public void Map(EventEntity evt)
        {
            // The name is added before the id is parsed. A missing or malformed id therefore
            // throws after DocumentName has already grown by one, leaving the two lists of unequal
            // length.
            DocumentName.Add(evt.Properties.FirstOrDefault(p => p.Name == "DocumentName")?.Value?.ToString() ?? "Unknown");
            DocumentIds.Add(Guid.Parse(evt.Properties.First(x => x.Name == "DocumentId").Value.ToString()!));
        }
    }
}
