/*
 * Reads the old and new document state and the document name from a raw event and renders a
 * state-change message. The count is ignored, and DocumentId is not filled by Map.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents
{
    public class UpdateDocumentStateLogEvent : ILogEvent<EventEntity>
    {
        public string DocumentName { get; set; } = null!;
        public Guid? DocumentId { get; set; }
        public string? OldDocumentState { get; set; }
        public string? NewDocumentState { get; set; }

        public static string Message => "User {User} heeft de status bij {DocumentName} gewijzigd van {OldDocumentState} naar {NewDocumentState}.";

        public string GetMessageTemplate(int count, string userName)
        {
            // The user is unquoted, and the three values are quoted in braces. For example, states
            // Draft and Final give {"Draft"} and {"Final"}. A null state renders {""} because null
            // concatenates as empty text.
            var message = Message.Replace("{User}", "{" + userName + "}");
            message = message.Replace("{OldDocumentState}", "{\"" + OldDocumentState + "\"}");
            message = message.Replace("{NewDocumentState}", "{\"" + NewDocumentState + "\"}");
            message = message.Replace("{DocumentName}", "{\"" + DocumentName + "\"}");
            return message;
        }

        public void Map(EventEntity evt)
        {
            // Missing state properties stay null, while a missing DocumentName falls back to
            // Unknown.
            OldDocumentState = evt.Properties.FirstOrDefault(p => p.Name == "OldDocumentState")?.Value?.ToString();
            NewDocumentState = evt.Properties.FirstOrDefault(p => p.Name == "NewDocumentState")?.Value?.ToString();
            DocumentName = evt.Properties.FirstOrDefault(p => p.Name == "DocumentName")?.Value?.ToString() ?? "Unknown";
        }
    }
}
