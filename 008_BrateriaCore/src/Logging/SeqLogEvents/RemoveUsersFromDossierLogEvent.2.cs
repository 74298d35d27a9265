using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents
{
    /// <summary>
    /// Reports users removed from a dossier; the count only decides between the singular and plural
    /// wording.
    /// </summary>
    public class RemoveUsersFromDossierLogEvent : ILogEvent<EventEntity>
    {
        public static string MessageSingleUser => "User {User} heeft een persoon verwijderd van het dossier.";
        public static string MessageMultipleUsers => "User {User} heeft meerdere personen verwijderd van het dossier.";

        public string GetMessageTemplate(int count, string userName)
        {
            // The user name is quoted, like in the add-users event.
            return (count == 1 ? MessageSingleUser : MessageMultipleUsers).Replace("{User}", "{\"" + (userName ?? "unknown") + "\"}");
        }

        public void Map(EventEntity evt)
        {
            // Don't need to save the usernames because the same log group should contain the same user IDs,
            // and we don't need them for the message template.
        }
    }
}
