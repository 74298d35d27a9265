namespace Brateria.Dossiers.Contracts.V1.Dossier.Enums;

/// <summary>
/// Values run 0 to 4 in declaration order. Failure, as the last member, is 4.
/// </summary>
public enum CompareDocumentsJobState
{
    Created,
    Enqueued,
    Processing,
    Success,
    Failure,

    // The names the compare handlers and the portal dialog use for the same states.
    Queued = Enqueued,
    NotStarted = Enqueued,
    Pending = Processing,
    Succeeded = Success,
    Failed = Failure
}
