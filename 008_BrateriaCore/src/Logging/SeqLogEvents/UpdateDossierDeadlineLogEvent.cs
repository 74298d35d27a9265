/*
 * Restores an old and a new dossier deadline from a Seq event as DateOnly values and prints them
 * in a Dutch sentence. ParseDateOnly handles the forms that the event value may take.
 */
using System.Globalization;
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents;

public class UpdateDossierDeadlineLogEvent : ILogEvent<EventEntity>
{
    public DateOnly? OldDeadline { get; set; }
    public DateOnly? NewDeadline { get; set; }

    public static string Message => "{User} heeft de deadline van dossier aangepast van {OldDeadline} naar {NewDeadline}.";

    public string GetMessageTemplate(int count, string userName)
    {
        // The invariant culture gives month/day/year order whatever the server culture is, and a
        // null deadline prints as {unknown}.
        return Message.Replace("{User}", $"{{{userName}}}")
            .Replace("{OldDeadline}", "{" + (OldDeadline?.ToString(CultureInfo.InvariantCulture) ?? "unknown") + "}")
            .Replace("{NewDeadline}", "{" + (NewDeadline?.ToString(CultureInfo.InvariantCulture) ?? "unknown") + "}");
    }

    public void Map(EventEntity evt)
    {
        OldDeadline = ParseDateOnly(evt.Properties.FirstOrDefault(p => p.Name == "OldDossierDate")?.Value);
        NewDeadline = ParseDateOnly(evt.Properties.FirstOrDefault(p => p.Name == "NewDossierDate")?.Value);
    }

    private static DateOnly? ParseDateOnly(object? value)
    {
        // A string is parsed with the current culture, and a DateTime loses its time of day.
        // Anything else yields null: a null value, a string that cannot be parsed, or a value of
        // another type.
        switch (value)
        {
            case string s when DateOnly.TryParse(s, out var dateOnly):
                return dateOnly;
            case DateTime dateTime:
                return DateOnly.FromDateTime(dateTime);
        }

        return null;
    }
}
