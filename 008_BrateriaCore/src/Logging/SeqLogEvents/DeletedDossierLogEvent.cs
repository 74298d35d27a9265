/*
 * Renders the Dutch message that a user deleted the dossier. Map reads no event properties,
 * because only the user name is substituted.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;
using Newtonsoft.Json.Linq;

namespace Brateria.Core.Logging.SeqLogEvents;

public class DeletedDossierLogEvent : ILogEvent<EventEntity>
{
    public static string Message  => "{User} heeft het Dossier verwijderd.";

    public string GetMessageTemplate(int count, string userName)
    {
        return Message.Replace("{User}", "{" + userName + "}");
    }

    public void Map(EventEntity evt)
    {
    }
}
