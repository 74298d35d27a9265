using Brateria.AskReply.Application.V1.Actions;
using Brateria.AskReply.Domain.Enums;

namespace Brateria.AskReply.Application.Abstractions;

/// <summary>
/// One kind of action a search query runs at a phase of its run.
/// </summary>
public interface IAction
{
    /// <summary>
    /// The action payload type this action handles; one action per type.
    /// </summary>
    ActionPayloadType Action { get; }

    /// <summary>
    /// Runs the action and answers with JSON to merge into the query's JSON, or null for nothing.
    /// </summary>
    Task<string?> HandleAsync(ActionContext context);
}
