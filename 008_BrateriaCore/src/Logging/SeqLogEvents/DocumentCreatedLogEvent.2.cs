/*
 * Gathers the created document's id and name from a raw event and renders a message about one or
 * several added documents.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents
{
    public class DocumentCreatedLogEvent : ILogEvent<EventEntity>
    {
        /// <summary>
        /// Overrides the default of 1 with the number of collected ids. One Map call per instance
        /// gives 1, so the group sum counts documents.
        /// </summary>
        public int Count() => DocumentIds.Count;
        public string DocumentName { get; set; } = null!;
        public Guid DocumentId { get; set; }
        public List<Guid> DocumentIds { get; set; } = new List<Guid>();
        public static string MessageSingleDocument => "User {User} heeft 1 document toegevoegd.";
        public static string MessageMultipleDocuments => "User {User} heeft {DocumentCount} documenten toegevoegd.";

        public string GetMessageTemplate(int count, string userName)
        {
            var message = count == 1 ? MessageSingleDocument : MessageMultipleDocuments;
            message = message.Replace("{User}", "{" + userName + "}");
            // With count 1 the singular text lacks {DocumentCount}, so this replacement changes
            // nothing. Count 5 inserts {"5"}.
            message = message.Replace("{DocumentCount}", "{\"" + count + "\"}");
            return message;
        }

        public void Map(EventEntity evt)
        {
            // First throws when the DocumentId property is missing, and Guid.Parse throws when its
            // text is not a GUID. DocumentName is then overwritten, so only the latest name is
            // kept.
            DocumentIds.Add(Guid.Parse(evt.Properties.First(x => x.Name == "DocumentId").Value.ToString()!));
            DocumentName = evt.Properties.FirstOrDefault(p => p.Name == "DocumentName")?.Value?.ToString() ?? "Unknown";
        }
    }
}
