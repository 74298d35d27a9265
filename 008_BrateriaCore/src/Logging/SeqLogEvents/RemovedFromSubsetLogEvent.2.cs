/*
 * Reads the subset name from a raw event and renders a singular or plural message about documents
 * removed from that subset. Count keeps the default of 1 per event.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents
{
    public class RemovedFromSubsetLogEvent : ILogEvent<EventEntity>
    {
        public Guid? SubsetId { get; set; }

        public string SubsetName { get; set; } = null!;

        public static string MessageSingleDocument => "User {User} heeft een document verwijderd van Subset {SubsetName}.";
        public static string MessageMultipleDocuments => "User {User} heeft meerdere documenten verwijderd van Subset {SubsetName}.";

        public string GetMessageTemplate(int count, string userName)
        {
            // The count only picks the singular or plural wording; no number appears in either
            // text. The user is unquoted and the subset name is quoted.
            return (count == 1 ? MessageSingleDocument : MessageMultipleDocuments).Replace("{User}", "{" + userName + "}").Replace("{SubsetName}", "{\"" + SubsetName + "\"}");
        }

        public void Map(EventEntity evt)
        {
            // Falls back to a fixed placeholder string when the property or its value is absent.
            SubsetName = evt.Properties.FirstOrDefault(p => p.Name == "SubsetName")?.Value?.ToString() ?? "Unkwown";
        }
    }
}
