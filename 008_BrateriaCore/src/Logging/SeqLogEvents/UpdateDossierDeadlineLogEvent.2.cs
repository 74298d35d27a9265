/*
 * Reads old and new deadline text from a raw event and renders a deadline-change message. It drops
 * the old date from the wording when none was logged.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents
{
    public class UpdateDossierDeadlineLogEvent : ILogEvent<EventEntity>
    {
        public string? NewDate { get; set; }
        public string? OldDate { get; set; }

        public static string MessageWithOldDate => "{User} heeft de deadline aangepast van {OldDate} naar {NewDate}.";
        public static string MessageWithoutOldDate => "{User} heeft de deadline aangepast naar {NewDate}.";

        public string GetMessageTemplate(int count, string userName)
        {
            // A null OldDate selects the text without {OldDate}, so the OldDate replacement below
            // finds nothing to replace.
            var message = OldDate == null
                ? MessageWithoutOldDate
                : MessageWithOldDate;
            // The user name is inserted raw without braces, while the dates are quoted in braces.
            // A null NewDate renders {""}.
            message = message.Replace("{User}", userName);
            message = message.Replace("{OldDate}", "{\"" + OldDate + "\"}");
            message = message.Replace("{NewDate}", "{\"" + NewDate + "\"}");
            return message;
        }

        public void Map(EventEntity evt)
        {
            // The property names use DeadLine with a capital L, and lookups are case-sensitive
            // string comparisons. The values are kept as their ToString text.
            OldDate = evt.Properties.FirstOrDefault(p => p.Name == "OldDeadLine")?.Value?.ToString();
            NewDate = evt.Properties.FirstOrDefault(p => p.Name == "NewDeadLine")?.Value?.ToString();
        }
    }
}
