/*
 * Reads the old and new dossier state from a raw event and renders a status-change message. The
 * count is ignored.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents
{
    public class UpdateDossierStateLogEvent : ILogEvent<EventEntity>
    {
        public string? NewState { get; set; }
        public string? OldState { get; set; }

        public static string Message => "{User} heeft de status van het dossier aangepast van {OldState} naar {NewState}.";

        public string GetMessageTemplate(int count, string userName)
        {
            // Unlike UpdateDossierStateDeadlineLogEvent, the user here is wrapped in braces. The
            // states are quoted, and a null state renders {""}.
            var message = Message.Replace("{User}", "{" + userName + "}");
            message = message.Replace("{OldState}", "{\"" + OldState + "\"}");
            message = message.Replace("{NewState}", "{\"" + NewState + "\"}");
            return message;
        }

        public void Map(EventEntity evt)
        {
            // Missing state properties leave the values null; there is no fallback text in Map.
            OldState = evt.Properties.FirstOrDefault(p => p.Name == "OldDossierState")?.Value?.ToString();
            NewState = evt.Properties.FirstOrDefault(p => p.Name == "NewDossierState")?.Value?.ToString();
        }
    }
}
