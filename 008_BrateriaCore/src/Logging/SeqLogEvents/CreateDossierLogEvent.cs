/*
 * Renders the Dutch message that a user created the dossier. The event carries nothing else, so
 * Map reads nothing.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents;

public class CreateDossierLogEvent : ILogEvent<EventEntity>
{
    public static string Message => "{User} heeft het dossier aangemaakt.";

    public string GetMessageTemplate(int count, string userName)
    {
        return Message.Replace("{User}", "{" + userName + "}");
    }

    public void Map(EventEntity evt)
    {
    }
}
