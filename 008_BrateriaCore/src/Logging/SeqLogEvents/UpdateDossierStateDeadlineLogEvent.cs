/*
 * Reads the old and new dossier state and an end date from a raw event and renders a status-change
 * message that includes the date. The date value can arrive as text or as a DateTime, and it is
 * normalised to a DateOnly before rendering. Missing states fall back to a placeholder in Map
 * itself, so the message's own unknown fallbacks only apply if Map was not called.
 */
using System.Globalization;
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents
{
    public class UpdateDossierStateDeadlineLogEvent : ILogEvent<EventEntity>
    {
        public string? NewState { get; set; }
        public string? OldState { get; set; }
        public DateOnly? Date { get; set; }

        public static string Message => "{User} heeft de status van het dossier aangepast van {OldState} naar {NewState} met einddatum {Date}.";

        public string GetMessageTemplate(int count, string userName)
        {
            var message = Message.Replace("{User}", userName);
            // The user was inserted raw on the line above, and the states are quoted in braces.
            message = message.Replace("{OldState}", "{\"" + (OldState ?? "unknown") + "\"}");
            // The date is wrapped in braces without quotes and formatted with the invariant
            // culture's short date pattern (month/day/year). A null Date renders {unknown}.
            message = message.Replace("{Date}", "{" + (Date?.ToString(CultureInfo.InvariantCulture) ?? "unknown") + "}");
            message = message.Replace("{NewState}", "{\"" + (NewState ?? "unknown") + "\"}");
            return message;
        }

        public void Map(EventEntity evt)
        {
            // A missing property or null value becomes Unknown here, so OldState and NewState are
            // non-null after Map.
            OldState = evt.Properties.FirstOrDefault(p => p.Name == "OldDossierState")?.Value?.ToString() ?? "Unknown";
            NewState = evt.Properties.FirstOrDefault(p => p.Name == "NewDossierState")?.Value?.ToString() ?? "Unknown";
            // The raw value is passed on as an object, so its runtime type decides how
            // ParseDateOnly handles it.
            var dateProp = evt.Properties.FirstOrDefault(p => p.Name == "Date")?.Value;
            Date = ParseDateOnly(dateProp);
        }

        // Helper method to handle Date conversion
        private static DateOnly? ParseDateOnly(object? value)
        {
            // Text is parsed with DateOnly.TryParse under the current culture, and a DateTime
            // keeps only its date part. Null, unparsable text, and any other type all give null.
            switch (value)
            {
                case string s when DateOnly.TryParse(s, out var result):
                    return result;
                case DateTime dt:
                    return DateOnly.FromDateTime(dt);
                default:
                    return null;
            }
        }
    }
}
