namespace Brateria.AskReply.Domain.Entities;

/// <summary>
/// Specifies when an action should be executed during the search query lifecycle.
/// </summary>
public enum ActionPhase
{
    /// <summary>
    /// Execute when the search query starts processing.
    /// </summary>
    OnStart = 0,

    /// <summary>
    /// Execute when each search result batch is completed.
    /// </summary>
    OnCompleteBatch = 1,

    /// <summary>
    /// Execute when the search query completes processing.
    /// </summary>
    OnCompletion = 2
}
