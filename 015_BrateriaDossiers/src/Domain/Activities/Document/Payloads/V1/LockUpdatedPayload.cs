using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Activities.Attributes;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;

/// <summary>
/// Represents the payload for the LockUpdated document activity: whether the lock change succeeded.
/// </summary>
[Activity(DocumentActivityType.LockUpdated, 1)]
public record LockUpdatedPayload : IPayload
{
    public LockUpdatedPayload(bool success)
    {
        Success = success;
    }

    public bool Success { get; init; }
}
