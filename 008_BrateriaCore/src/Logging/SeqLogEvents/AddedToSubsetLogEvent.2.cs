/*
 * Reads the subset name from a raw event and renders a template saying how many documents a user
 * added to that subset. Count keeps the interface default of 1, so a group's total equals its
 * number of events.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents
{
    public class AddedToSubsetLogEvent : ILogEvent<EventEntity>
    {
        public Guid? SubsetId { get; set; }

        public string SubsetName { get; set; } = null!;

        public static string MessageSingleDocument => "User {User} heeft 1 document toegevoegd aan Subset {SubsetName}.";
        public static string MessageMultipleDocuments => "User {User} heeft {DocumentCount} documenten toegevoegd aan Subset {SubsetName}.";

        public string GetMessageTemplate(int count, string userName)
        {
            var message = count == 1 ? MessageSingleDocument : MessageMultipleDocuments;
            // The user is wrapped in braces without quotes, for example {user1}. With count 1 the
            // singular text has no {DocumentCount}, so the next replacement does nothing. Count 4
            // gives {"4"}.
            message = message.Replace("{User}", "{" + userName + "}");
            message = message.Replace("{DocumentCount}", "{\"" + count + "\"}");
            message = message.Replace("{SubsetName}", "{\"" + SubsetName + "\"}");
            return message;
        }

        public void Map(EventEntity evt)
        {
            // A missing SubsetName property or a null value falls back to Unknown. SubsetId is not
            // filled here.
            SubsetName = evt.Properties.FirstOrDefault(p => p.Name == "SubsetName")?.Value?.ToString() ?? "Unknown";
        }
    }
}
