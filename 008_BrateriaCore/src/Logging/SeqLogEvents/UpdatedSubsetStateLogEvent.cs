/*
 * Reads the old and new subset state and the subset name from a raw event and renders a
 * state-change message. The count is ignored, and SubsetId is not filled by Map.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents
{
    public class UpdatedSubsetStateLogEvent : ILogEvent<EventEntity>
    {
        public Guid? SubsetId { get; set; }
        public string? OldSubsetState { get; set; }
        public string? NewSubsetState { get; set; }
        public string? SubsetName { get; set; }
        public static string Message => "User {User} heeft de status van Subset {SubsetName} gewijzigd van {OldSubsetState} naar {NewSubsetState}.";

        public void Map(EventEntity evt)
        {
            // All three values stay null when their property is missing or has a null value.
            OldSubsetState = evt.Properties.FirstOrDefault(p => p.Name == "OldSubsetState")?.Value?.ToString();
            NewSubsetState = evt.Properties.FirstOrDefault(p => p.Name == "NewSubsetState")?.Value?.ToString();
            SubsetName = evt.Properties.FirstOrDefault(p => p.Name == "SubsetName")?.Value?.ToString();
        }

        public string GetMessageTemplate(int count, string userName)
        {
            // Each null value becomes unknown. The states are quoted inside braces, while the user
            // and SubsetName are wrapped in braces without quotes. For example, a subset named
            // Batch renders as {Batch}, and a missing old state renders as {"unknown"}.
            return Message.Replace("{User}", "{" + userName + "}")
                          .Replace("{NewSubsetState}", "{\"" + (NewSubsetState ?? "unknown") + "\"}")
                          .Replace("{OldSubsetState}", "{\"" + (OldSubsetState ?? "unknown") + "\"}")
                          .Replace("{SubsetName}", "{" + (SubsetName ?? "unknown") + "}");
        }
    }
}
