/*
 * Maps the old and new applicant names of a dossier from a Seq event and renders them in a Dutch
 * sentence, with each name quoted inside braces.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents;

public class UpdateDossierApplicantNameLogEvent : ILogEvent<EventEntity>
{
    public string? OldApplicantName { get; set; }
    public string? NewApplicantName { get; set; }

    public static string Message => "{User} heeft de naam van de aanvrager van het dossier aangepast van {OldApplicantName} naar {NewApplicantName}.";

    public string GetMessageTemplate(int count, string userName)
    {
        // Names are inserted exactly as given, and a null name becomes {""}.
        return Message.Replace("{User}", $"{{{userName}}}")
            .Replace("{OldApplicantName}", "{\"" + OldApplicantName + "\"}")
            .Replace("{NewApplicantName}", "{\"" + NewApplicantName + "\"}");
    }

    public void Map(EventEntity evt)
    {
        // The message text speaks of the applicant, and the values come from the properties
        // named ApplicantName.
        OldApplicantName = evt.Properties.FirstOrDefault(p => p.Name == "OldApplicantName")?.Value?.ToString();
        // If several properties share this name, FirstOrDefault takes the first one.
        NewApplicantName = evt.Properties.FirstOrDefault(p => p.Name == "NewApplicantName")?.Value?.ToString();
    }
}
