/*
 * Reads old and new dossier names from a raw event and renders a rename message. The count is
 * ignored.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents
{
    public class UpdateDossierNameLogEvent : ILogEvent<EventEntity>
    {
        public string? NewName { get; set; }
        public string? OldName { get; set; }

        public static string Message => "{User} heeft de dossiernaam aangepast van {OldName} naar {NewName}.";

        public string GetMessageTemplate(int count, string userName)
        {
            // The user name is inserted raw, while both names are quoted in braces. A missing name
            // concatenates as empty text and renders {""}.
            var message = Message.Replace("{User}", userName);
            message = message.Replace("{OldName}", "{\"" + OldName + "\"}");
            message = message.Replace("{NewName}", "{\"" + NewName + "\"}");
            return message;
        }

        public void Map(EventEntity evt)
        {
            // The properties are OldDossierName and NewDossierName, stored under shorter property
            // names here.
            OldName = evt.Properties.FirstOrDefault(p => p.Name == "OldDossierName")?.Value?.ToString();
            NewName = evt.Properties.FirstOrDefault(p => p.Name == "NewDossierName")?.Value?.ToString();
        }
    }
}
