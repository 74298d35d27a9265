/*
 * Numbers document states from 1 to 17; no member is zero, so default(DocumentState) matches no
 * named state.
 */
namespace Brateria.Dossiers.Domain.Enums;

public enum DocumentState
{
    New = 1,
    Processing = 2,
    ValidationReady = 3,
    Validating = 4,
    Saved = 5,
    Finalizing = 6,
    Anonymized = 7,
    Error = 8,
    Failure = 9,
    Queued = 10,
    ImportPending = 11,
    Locked = 12,
    Saving = 13,
    Unlocked = 14,
    DupPages = 15,
    DupPagesRelevant = 16,
    DupPagesDeleted = 17,
}
