/*
 * Renders the Dutch message that a user created a subset. Map first stores the subset name from
 * the event.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents;

public class CreatedSubsetLogEvent : ILogEvent<EventEntity>
{
    public string? SubsetName { get; set; }
public static string Message => "{User} heeft de subset {SubsetName} aangemaakt.";

    public string GetMessageTemplate(int count, string userName)
    {
        return Message.Replace("{User}", "{" + userName + "}").Replace("{SubsetName}", "{\"" + SubsetName + "\"}");
    }

    public void Map(EventEntity evt)
    {
        // A missing name becomes Unknown, which is then quoted like any other name, giving
        // {"Unknown"}.
        this.SubsetName = evt.Properties.FirstOrDefault(p => p.Name == "SubsetName")?.Value?.ToString() ?? "Unknown";
    }
}
