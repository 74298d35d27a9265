/*
 * Reads the old and new dossier names from a Seq event and fills them, quoted inside braces, into
 * a private Dutch message template.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents;

public class UpdateDossierNameLogEvent : ILogEvent<EventEntity>
{
    /// <summary>
    /// Both names start as lowercase unknown, and that is what the template shows if
    /// GetMessageTemplate runs before Map.
    /// </summary>
    private string OldDossierName { get; set; } = "unknown";
    private string NewDossierName { get; set; } = "unknown";

    private static string Message => "{User} heeft de naam van het dossier aangepast van {OldDossierName} naar {NewDossierName}.";

    public string GetMessageTemplate(int count, string userName)
    {
        return Message.Replace("{User}", $"{{{userName}}}")
            .Replace("{NewDossierName}", "{\"" + NewDossierName + "\"}")
            .Replace("{OldDossierName}", "{\"" + OldDossierName + "\"}");
    }

    public void Map(EventEntity evt)
    {
        // A missing property is stored as Unknown with a capital letter, which differs from the
        // lowercase starting value.
        NewDossierName = evt.Properties.FirstOrDefault(p => p.Name == "NewDossierName")?.Value?.ToString() ?? "Unknown";
        OldDossierName = evt.Properties.FirstOrDefault(p => p.Name == "OldDossierName")?.Value?.ToString() ?? "Unknown";
    }
}
