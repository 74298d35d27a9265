/*
 * Contract for a dossier's status history. It records the initial status, applies a status change
 * with old and new value snapshots, the author, a UTC time and a comment, and records a removal.
 * CreateSummary is the only synchronous member and turns the dossier into a
 * DossierThroughputSummary.
 */
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Abstractions;

public interface IDossierThroughputService
{
    Task AddInitialStatusHistoryAsync(
        Dossier dossier,
        string statusValueSnapshot);

    Task ApplyStatusChangeAsync(
        Dossier dossier,
        Guid newStatusKey,
        string oldStatusValueSnapshot,
        string newStatusValueSnapshot,
        int createdByUserId,
        DateTime changedAtUtc,
        string comment);

    Task ApplyRemovedStatusAsync(
        Dossier dossier,
        string currentStatusValueSnapshot,
        int createdByUserId,
        DateTime removedAtUtc);

    DossierThroughputSummary CreateSummary(Dossier dossier);
}
