/*
 * Renders the Dutch message that a user created a subset, prefixed with the word User. Map stores
 * the subset name from the Seq event, and GetMessageTemplate substitutes it.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;
using System.Globalization;

namespace Brateria.Core.Logging.SeqLogEvents;

public class SubsetCreatedLogEvent : ILogEvent<EventEntity>
{
    public string? SubsetName { get; set; }

    public static string Message => "User {User} heeft Subset {SubsetName} aangemaakt.";
    
    public void Map(EventEntity evt)
    {
        this.SubsetName = evt.Properties.FirstOrDefault(p => p.Name == "SubsetName")?.Value?.ToString();
    }

    public string GetMessageTemplate(int count, string userName)
    {
        // When SubsetName is null, bare Unknown is used without braces. Otherwise a name such as
        // Q1 becomes {"Q1"}.
        var subsetName = "Unknown";
        if (SubsetName != null)
        {
            subsetName = "{\"" + SubsetName + "\"}";
        }

        return Message.Replace("{User}", "{" + userName + "}")
            .Replace("{SubsetName}", subsetName)
            .Replace("{Count}", "{" + count.ToString(CultureInfo.InvariantCulture) + "}");
    }
}
