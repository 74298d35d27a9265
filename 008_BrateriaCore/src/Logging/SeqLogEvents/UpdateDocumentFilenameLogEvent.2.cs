/*
 * Reads the old and new file names from a raw event and renders a rename message with both names
 * quoted. DocumentName and DocumentId are declared but not filled by Map.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents
{

    public class UpdateDocumentFilenameLogEvent : ILogEvent<EventEntity>
    {
        public string DocumentName { get; set; } = null!;
        public Guid? DocumentId { get; set; }
        public string? OldDocumentName { get; set; }
        public string? NewDocumentName { get; set; }
        public static string Message => "User {User} heeft de bestandsnaam {OldDocumentName} gewijzigd naar {NewDocumentName}.";
        public string GetMessageTemplate(int count, string userName)
        {
            var message = Message.Replace("{User}", "{" + userName + "}");
            // A null name concatenates as empty text, so a missing property renders as {""}.
            message = message.Replace("{OldDocumentName}", "{\"" + OldDocumentName + "\"}");
            message = message.Replace("{NewDocumentName}", "{\"" + NewDocumentName + "\"}");
            return message;
        }

        public void Map(EventEntity evt)
        {
            // The event properties are named OldFilename and NewFilename, not the names of the
            // placeholders.
            OldDocumentName = evt.Properties.FirstOrDefault(p => p.Name == "OldFilename")?.Value?.ToString();
            NewDocumentName = evt.Properties.FirstOrDefault(p => p.Name == "NewFilename")?.Value?.ToString();
        }
    }
}
