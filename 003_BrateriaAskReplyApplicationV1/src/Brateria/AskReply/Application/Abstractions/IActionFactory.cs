using Brateria.AskReply.Domain.Enums;

namespace Brateria.AskReply.Application.Abstractions;

public interface IActionFactory
{
    /// <summary>
    /// The action registered for the type, or null when there is none.
    /// </summary>
    IAction? GetAction(ActionPayloadType action);
}
