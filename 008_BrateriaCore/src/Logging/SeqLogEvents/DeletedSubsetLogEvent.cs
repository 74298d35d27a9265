using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents;

/// <summary>
/// Renders the Dutch message that a user deleted a subset. Map must store the subset name before
/// the template is built.
/// </summary>
public class DeletedSubsetLogEvent : ILogEvent<EventEntity>
{
    public string? SubsetName { get; set; }
    
    public static string Message => "{User} heeft de subset {SubsetName} verwijderd.";

    public string GetMessageTemplate(int count, string userName)
    {
        return Message.Replace("{User}", "{" + userName + "}").Replace("{SubsetName}", "{\"" + SubsetName + "\"}");
    }

    public void Map(EventEntity evt)
    {
        // If no SubsetName property exists, Unknown is used, and the template shows it as
        // {"Unknown"}.
        this.SubsetName = evt.Properties.FirstOrDefault(p => p.Name == "SubsetName")?.Value?.ToString() ?? "Unknown";
    }
}
