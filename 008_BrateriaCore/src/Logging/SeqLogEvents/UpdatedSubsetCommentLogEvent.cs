/*
 * Reads the old and new subset comment and the subset name from a raw event, and renders a
 * note-change message. It picks the wording with or without the old comment depending on whether
 * one was logged. SubsetId is not filled by Map.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents
{
    public class UpdatedSubsetCommentLogEvent : ILogEvent<EventEntity>
    {
        public Guid? SubsetId { get; set; }
        public string? OldSubsetComment { get; set; }
        public string? NewSubsetComment { get; set; }
        public string? SubsetName { get; set; }
        public static string MessageWithOlddComment => "User {User} heeft de notitie van Subset {SubsetName} gewijzigd van {OldSubsetComment} naar {NewSubsetComment}.";
        public static string MessageWithoutOldComment => "User {User} heeft de notitie van Subset {SubsetName} gewijzigd naar {NewSubsetComment}.";


        public void Map(EventEntity evt)
        {
            // A missing property or null value stays null. A null OldSubsetComment later selects
            // the shorter wording.
            OldSubsetComment = evt.Properties.FirstOrDefault(p => p.Name == "OldSubsetComment")?.Value?.ToString();
            NewSubsetComment = evt.Properties.FirstOrDefault(p => p.Name == "NewSubsetComment")?.Value?.ToString();
            SubsetName = evt.Properties.FirstOrDefault(p => p.Name == "SubsetName")?.Value?.ToString();
        }

        public string GetMessageTemplate(int count, string userName)
        {
            // The with-old text is chosen only when OldSubsetComment is non-null, so its unknown
            // fallback is never rendered. On the shorter text, that first replacement finds no
            // placeholder. NewSubsetComment and SubsetName fall back to unknown, quoted in braces,
            // while the user is not quoted.
            var message = (OldSubsetComment == null ? MessageWithoutOldComment : MessageWithOlddComment)
                          .Replace("{OldSubsetComment}", "{\"" + (OldSubsetComment ?? "unknown") + "\"}")
                          .Replace("{User}", "{" + userName + "}")
                          .Replace("{NewSubsetComment}", "{\"" + (NewSubsetComment ?? "unknown") + "\"}")
                          .Replace("{SubsetName}", "{\"" + (SubsetName ?? "unknown") + "\"}");
            return message;
        }
    }
}
