/*
 * Renders a fixed dossier-created message for a user. It reads nothing from the event and ignores
 * the count.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents
{
    public class CreateDossierLogEvent : ILogEvent<EventEntity>
    {
        public static string Message => "User {User} heeft het dossier aangemaakt.";

        public string GetMessageTemplate(int count, string userName)
        {
            // The user name is put in braces without quotes.
            return Message.Replace("{User}", "{" + userName + "}");
        }

        public void Map(EventEntity evt)
        {
            // Not necessary
        }
    }
}
