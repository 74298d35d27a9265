/*
 * Renders a fixed message for an export of the whole dossier. The event carries nothing needed,
 * and the count is ignored.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents
{
    public class CreatedFullExportLogEvent : ILogEvent<EventEntity>
    {
        public static string Message => "User {User} heeft een export aangemaakt van het volledige dossier.";

        public string GetMessageTemplate(int count, string userName)
        {
            // Only {User} is replaced; there are no other placeholders.
            return Message.Replace("{User}", "{" + userName + "}");
        }

        public void Map(EventEntity evt)
        {
            // Blank and empty. No mapping necessary.
        }
    }
}
