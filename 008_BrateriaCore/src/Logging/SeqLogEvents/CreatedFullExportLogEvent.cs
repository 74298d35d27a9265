/*
 * Renders the Dutch message that a user exported the whole dossier. Map reads nothing, because
 * only the user is substituted.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents;

public class CreatedFullExportLogEvent : ILogEvent<EventEntity>
{
    public static string Message => "{User} heeft een export gemaakt van het hele dossier.";

    public string GetMessageTemplate(int count, string userName)
    {
        return Message.Replace("{User}", "{" + userName + "}");
    }

    public void Map(EventEntity evt)
    {
    }
}
