/*
 * Rebuilds the Dutch audit message for users being added to a dossier from a Seq event. Map reads
 * the AddedUserNames array and DocumentState from the event properties. GetMessageTemplate then
 * splices the acting user and the added names into Message, so Map must run before it.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;
using Newtonsoft.Json.Linq;

namespace Brateria.Core.Logging.SeqLogEvents;

public class AddUsersToDossierLogEvent : ILogEvent<EventEntity>
{
    public List<string>? AddedUserNames { get; set; }
    public string DocumentState { get; set; } = "unknown";
    
    public static string Message => "{User} heeft de gebruikers {AddedUserNames} aan het dossier toegevoegd.";

    public string GetMessageTemplate(int count, string userName)
    {
        // Each name becomes {"name"}, joined by ", ", so ["a","b"] gives {"a"}, {"b"}. A null list
        // yields null, and Replace then removes the placeholder. Aggregate has no seed, so the
        // list must hold at least one name.
        string? userNameTemplate = AddedUserNames?
            .Select(g => "{\"" + g + "\"}")
            .Aggregate((working, next) => working + ", " + next);

        return Message
            .Replace("{User}", "{" + userName + "}")
            .Replace("{AddedUserNames}", userNameTemplate);
    }

    public void Map(EventEntity evt)
    {
        this.DocumentState = evt.Properties.FirstOrDefault(p => p.Name == "DocumentState")?.Value?.ToString() ?? "Unknown";
        
        var usersValue = evt.Properties.FirstOrDefault(p => p.Name == "AddedUserNames")?.Value as JArray;
        this.AddedUserNames = usersValue?.ToObject<List<string>>();
    }
}
