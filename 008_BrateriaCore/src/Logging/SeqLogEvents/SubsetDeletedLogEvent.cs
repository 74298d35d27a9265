/*
 * Renders the Dutch message that a user deleted a subset. Map stores the SubsetName property, and
 * GetMessageTemplate substitutes it or falls back to bare Unknown.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;
using System.Globalization;

namespace Brateria.Core.Logging.SeqLogEvents;

public class SubsetDeletedLogEvent : ILogEvent<EventEntity>
{
    public string? SubsetName { get; set; }
    /// <summary>
    /// The placeholder here is {Subset}, not {SubsetName}, and it matches the Replace below.
    /// </summary>
    public static string Message => "User {User} heeft Subset {Subset} verwijderd.";
    
    public void Map(EventEntity evt)
    {
        this.SubsetName = evt.Properties.FirstOrDefault(p => p.Name == "SubsetName")?.Value?.ToString();
    }

    public string GetMessageTemplate(int count, string userName)
    {
        var subsetName = "Unknown";
        if (SubsetName != null)
        {
            subsetName = "{\"" + SubsetName + "\"}";
        }

        return Message.Replace("{User}", "{" + userName + "}")
            .Replace("{Subset}", subsetName)
            .Replace("{Count}", "{" + count.ToString(CultureInfo.InvariantCulture) + "}");
    }
}
