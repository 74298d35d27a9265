/*
 * Renders a fixed message that a user removed the dossier. Map reads nothing from the event.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents
{
    public class DeletedDossierLogEvent : ILogEvent<EventEntity>
    {
        /// <summary>
        /// Replaces the interface default of 1 with the length of DocumentName, which Map in this
        /// class leaves unchanged.
        /// </summary>
        public int Count() => DocumentName.Count;
        public List<string> DocumentName { get; set; } = new List<string>();
        public static string Message => "User {User} heeft het dossier verwijderd..";

        public string GetMessageTemplate(int count, string userName)
        {
            return Message.Replace("{User}", "{" + userName + "}");
        }

        public void Map(EventEntity evt)
        {

        }
    }
}
