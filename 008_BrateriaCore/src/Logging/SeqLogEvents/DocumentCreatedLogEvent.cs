/*
 * Renders the Dutch message for documents being created. The count comes from the caller, so Map
 * reads nothing.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;
using System.Globalization;

namespace Brateria.Core.Logging.SeqLogEvents;

public class DocumentCreatedLogEvent : ILogEvent<EventEntity>
{
    public static string Message => "{User} heeft {Count} Documenten aangemaakt.";

    public void Map(EventEntity evt)
    {
    }

    public string GetMessageTemplate(int count, string userName)
    {
        // A count of 3 for user1 gives "{user1} heeft {3} Documenten aangemaakt.".
        // InvariantCulture keeps the digits free of locale formatting.
        return Message.Replace("{User}", "{" + userName + "}").Replace("{Count}", "{" + count.ToString(CultureInfo.InvariantCulture) + "}");
    }
}
