/*
 * Collects the exported document id from each mapped event and renders a singular or plural export
 * message. The plural message shows how many documents were exported in the group.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents
{
    public class CreatedExportLogEvent : ILogEvent<EventEntity>
    {
        public static string MessageSingleDocument => "User {User} heeft een export aangemaakt voor document.";
        /// <summary>
        /// The {count} placeholder is replaced with the document count.
        /// </summary>
        public static string MessageMultipleDocuments => "User {User} heeft een export aangemaakt voor {count} documenten.";

        public string GetMessageTemplate(int count, string userName)
        {
            // {count} is replaced with the bare number, without braces or quotes. The singular
            // text has no {count}, so that replacement does nothing when the count is 1.
            return (count == 1 ? MessageSingleDocument : MessageMultipleDocuments).Replace("{User}", "{" + userName + "}").Replace("{count}", count.ToString());
        }

        /// <summary>
        /// Replaces the interface default of 1 with the number of ids that Map added to this
        /// instance.
        /// </summary>
        public int Count() => DocumentIds.Count;

        public void Map(EventEntity evt)
        {
            // First throws if the event has no DocumentIds property. Guid.Parse throws if the
            // value's text is not a single GUID.
            DocumentIds.Add(Guid.Parse(evt.Properties.First(x => x.Name == "DocumentIds").Value.ToString()!));
        }

        public List<Guid> DocumentIds { get; set; } = new List<Guid>();
    }
}
