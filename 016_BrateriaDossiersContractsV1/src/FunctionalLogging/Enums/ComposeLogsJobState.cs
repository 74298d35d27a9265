namespace Brateria.Dossiers.Contracts.V1.FunctionalLogging.Enums;

/// <summary>
/// Values run 0 to 3 in declaration order. This enum has no failure state, unlike
/// CompareDocumentsJobState.
/// </summary>
public enum ComposeLogsJobState
{
    Created,
    Enqueued,
    Processing,
    Success,

    // The names the functional-logging handler and the portal use for the same states.
    Scheduled = Enqueued,
    Queued = Enqueued,
    Succeeded = Success
}
