/*
 * Reads the old and new subset name from a raw event and renders a rename message. The count is
 * ignored, and SubsetId is not filled by Map.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents
{
    public class UpdatedSubsetNameLogEvent : ILogEvent<EventEntity>
    {
        public Guid? SubsetId { get; set; }
        public string? OldSubsetName { get; set; }
        public string? NewSubsetName { get; set; }
        public static string Message => "User {User} heeft de naam van Subset {OldSubsetName} gewijzigd naar {NewSubsetName}.";

        public void Map(EventEntity evt)
        {
            // Missing properties leave the names null; GetMessageTemplate supplies the fallback.
            OldSubsetName = evt.Properties.FirstOrDefault(p => p.Name == "OldSubsetName")?.Value?.ToString();
            NewSubsetName = evt.Properties.FirstOrDefault(p => p.Name == "NewSubsetName")?.Value?.ToString();
        }

        public string GetMessageTemplate(int count, string userName)
        {
            // Null names become unknown, so a rename with no old name renders {"unknown"}. The
            // user is wrapped in braces without quotes.
            return Message.Replace("{User}", "{" + userName + "}")
                          .Replace("{NewSubsetName}", "{\"" + (NewSubsetName ?? "unknown") + "\"}")
                          .Replace("{OldSubsetName}", "{\"" + (OldSubsetName ?? "unknown") + "\"}");
        }
    }
}
