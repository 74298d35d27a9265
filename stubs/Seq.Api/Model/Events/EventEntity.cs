// Stand-in for the Seq.Api client: replacement of the members this project calls; not the vendor's code.
using Seq.Api.Model.Shared;

namespace Seq.Api.Model.Events;

/// <summary>An event as GET api/events returns it.</summary>
public class EventEntity
{
    /// <summary>The server's id of the event, used to page on.</summary>
    public string? Id { get; set; }

    /// <summary>ISO-8601 UTC timestamp, as sent by the server.</summary>
    public string? Timestamp { get; set; }

    public List<EventPropertyPart> Properties { get; set; } = [];

    public List<MessageTemplateTokenPart> MessageTemplateTokens { get; set; } = [];
}
