/*
 * Holds log events that share one kind of action and renders them as a single message, with the
 * counts taken from every event.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.Common
{
    public class SeqLogGroup
    {
        public string Type { get; set; }
        public DateTime MinTimeStamp { get; set; }
        public Guid? SubsetId { get; set; }
        public List<ILogEvent<EventEntity>> Logs { get; set; } = new List<ILogEvent<EventEntity>>();
        public DateTime LastTimestamp { get; set; }
        public string Username { get; set; } = string.Empty;

        public string GetMessage()
        {
            // Logs must hold at least one event. With an empty list, FirstOrDefault returns null
            // and the call throws. Three single-document events sum to 3, which selects the plural
            // wording.
            var totalCount = Logs.Sum(x => x.Count());
            return Logs.FirstOrDefault()!.GetMessageTemplate(totalCount, Username);
        }

    }
}
