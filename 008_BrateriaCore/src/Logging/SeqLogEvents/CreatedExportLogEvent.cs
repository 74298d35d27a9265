/*
 * Renders the Dutch message that a user made an export. Map reads nothing, because the message
 * needs only the user.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents;

public class CreatedExportLogEvent : ILogEvent<EventEntity>
{
    public static string Message => "{User} heeft een export gemaakt.";

    public string GetMessageTemplate(int count, string userName)
    {
        return Message.Replace("{User}", "{" + userName + "}");
    }

    public void Map(EventEntity evt)
    {
    }
}
