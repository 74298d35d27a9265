/*
 * Reads the subset name from a raw event and renders a message that a user created that subset.
 * The count is ignored.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents
{
    public class CreatedSubsetLogEvent : ILogEvent<EventEntity>
    {
        public string SubsetName { get; set; } = null!;
        public Guid? SubsetId { get; set; }
        public static string Message => "User {User} heeft Subset {SubsetName} aangemaakt.";

        public string GetMessageTemplate(int count, string userName)
        {
            // SubsetName is quoted inside braces while the user is not. A null SubsetName
            // concatenates as empty text, giving {""}.
            return Message.Replace("{User}", "{" + userName + "}").Replace("{SubsetName}", "{\"" + SubsetName + "\"}");
        }

        public void Map(EventEntity evt)
        {
            // Falls back to Unknown when the property or its value is absent.
            SubsetName = evt.Properties.FirstOrDefault(p => p.Name == "SubsetName")?.Value?.ToString() ?? "Unknown";
        }
    }
}
