/*
 * Rebuilds the Dutch message for users being removed from a dossier. Map loads the
 * RemovedUserNames array from the Seq event, and GetMessageTemplate quotes each name and joins the
 * names into Message.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;
using Newtonsoft.Json.Linq;

namespace Brateria.Core.Logging.SeqLogEvents;

public class RemoveUsersFromDossierLogEvent : ILogEvent<EventEntity>
{
    public List<string>? RemovedUserNames { get; set; }
    
    public static string Message => "{User} heeft de gebruikers {RemovedUserNames} uit het dossier verwijderd.";
    
    public string GetMessageTemplate(int count, string userName)
    {
        // ["a","b"] gives {"a"}, {"b"}. A null list yields null, which makes Replace remove the
        // placeholder. Aggregate without a seed needs at least one name.
        string? userNameTemplate = RemovedUserNames?
            .Select(g => "{\"" + g + "\"}")
            .Aggregate((working, next) => working + ", " + next);
        
        return Message
            .Replace("{User}", "{" + userName + "}")
            .Replace("{RemovedUserNames}", userNameTemplate);
    }

    public void Map(EventEntity evt)
    {
        var usersValue = evt.Properties.FirstOrDefault(p => p.Name == "RemovedUserNames")?.Value as JArray;
        if (usersValue != null)
        {
            this.RemovedUserNames = usersValue.ToObject<List<string>>();
        }
        else
        {
            // The list is set explicitly, so names from an earlier Map call do not remain when the
            // property is absent.
            this.RemovedUserNames = null;
        }
    }
}
