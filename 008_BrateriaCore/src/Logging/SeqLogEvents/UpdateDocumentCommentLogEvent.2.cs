/*
 * Reads old and new comment text and the document name from a raw event, and renders a message
 * about a changed document note. It chooses between two wordings depending on whether an old
 * comment existed. DocumentId is not filled by Map.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents
{
    public class UpdateDocumentCommentLogEvent : ILogEvent<EventEntity>
    {
        public string DocumentName { get; set; } = null!;
        public Guid? DocumentId { get; set; }
        public string? OldComment { get; set; }
        public string? NewComment { get; set; }
        public static string MessageWithOlddComment => "User {User} heeft de notitie bij document {DocumentName} gewijzigd van {OldComment} naar {NewComment}.";
        public static string MessageWithoutOldComment => "User {User} heeft de notitie bij document {DocumentName} gewijzigd naar {NewComment}.";

        public void Map(EventEntity evt)
        {
            // A missing OldComment property or null value leaves OldComment null, which later
            // selects the shorter wording.
            OldComment = evt.Properties.FirstOrDefault(p => p.Name == "OldComment")?.Value?.ToString();
            NewComment = evt.Properties.FirstOrDefault(p => p.Name == "NewComment")?.Value?.ToString();
            DocumentName = evt.Properties.FirstOrDefault(p => p.Name == "DocumentName")?.Value?.ToString() ?? "Unknown";
        }

        public string GetMessageTemplate(int count, string userName)
        {
            // {OldComment} is filled only in the with-old text, and before the other replacements.
            // An empty string counts as present and renders {""}.
            var message = OldComment == null
                          ? MessageWithoutOldComment
                          : MessageWithOlddComment.Replace("{OldComment}", "{\"" + OldComment + "\"}");

            // A null NewComment becomes unknown. The user stays unquoted while the other values
            // are quoted, so a document named report becomes {"report"}.
            message = message.Replace("{User}", "{" + userName + "}")
                             .Replace("{NewComment}", "{\"" + (NewComment ?? "unknown") + "\"}")
                             .Replace("{DocumentName}", "{\"" + DocumentName + "\"}");

            return message;
        }
    }
}
