/*
 * Renders a fixed subset-deleted message that names only the user. Map reads nothing and the count
 * is ignored, so every group yields the same text.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents
{
    public class DeletedSubsetLogEvent : ILogEvent<EventEntity>
    {
        public static string Message => "User {User} heeft het Subset Verwijderd.";

        public string GetMessageTemplate(int count, string userName)
        {
            return Message.Replace("{User}", "{" + userName + "}");
        }

        public void Map(EventEntity evt)
        {
        }
    }
}
