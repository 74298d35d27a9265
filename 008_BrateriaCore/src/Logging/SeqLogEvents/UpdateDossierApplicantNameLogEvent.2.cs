/*
 * Reads old and new applicant names from a raw event and renders one of two messages, depending on
 * whether an old name was logged. Unlike most events, the values are inserted without braces or
 * quotes.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents
{
    public class UpdateDossierApplicantNameLogEvent : ILogEvent<EventEntity>
    {
        public static string MessageWithoutOldName => "{User} heeft de naam van de aanvrager van de zaak aangepast naar {NewName}.";
        public static string Message => "{User} heeft de naam van de aanvrager van de zaak aangepast van {OldName} naar {NewName}.";

        public string GetMessageTemplate(int count, string userName)
        {
            // The branch follows HasOldName, set in Map, rather than whether OldName is null.
            if (!HasOldName)
            {
                // The user name is inserted raw. If NewName is null, String.Replace treats the
                // null replacement as empty and removes the placeholder.
                return MessageWithoutOldName.Replace("{User}", userName).Replace("{NewName}", NewName!);
            }
            else
            {
                return Message.Replace("{User}", userName).Replace("{OldName}", OldName!).Replace("{NewName}", NewName!);
            }
        }

        public void Map(EventEntity evt)
        {
            // HasOldName only checks that the property exists. A present property with a null
            // value still selects the with-old text, and {OldName} is then removed.
            HasOldName = evt.Properties.Any(p => p.Name == "OldName");
            OldName = evt.Properties.FirstOrDefault(p => p.Name == "OldName")?.Value?.ToString();
            NewName = evt.Properties.FirstOrDefault(p => p.Name == "NewName")?.Value?.ToString();
        }

        public bool HasOldName { get; set; }
        public string? OldName { get; set; }
        public string? NewName { get; set; }
    }
}
