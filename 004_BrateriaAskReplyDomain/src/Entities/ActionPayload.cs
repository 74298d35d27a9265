/*
 * Describes one action of a given type to run at a phase of a search query's lifecycle; Create
 * always wraps a new instance, with a freshly generated Guid id, in a successful Result.
 */
using Brateria.AskReply.Domain.Enums;
using Brateria.Common.Crosscutting.Primitives;
using Brateria.Common.Crosscutting.ResultPattern;

namespace Brateria.AskReply.Domain.Entities;

public class ActionPayload : Entity
{
    /// <summary>
    /// Every instance starts at this version, and no method here changes it.
    /// </summary>
    public string Version { get; private set; } = "1.0";

    public ActionPayloadType Type { get; private set; }

    public Guid SearchQueryId { get; private set; }

    public ActionPhase Phase { get; private set; }

    private ActionPayload(ActionPayloadType type, ActionPhase phase)
        : base(Guid.NewGuid())
    {
        Type = type;
        Phase = phase;
    }

    public static Result<ActionPayload> Create(
        ActionPayloadType type,
        ActionPhase phase
    )
    {
        return Result<ActionPayload>.Success(new ActionPayload(type, phase));
    }
}
