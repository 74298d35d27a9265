/*
 * Contract that restores state for the given document ids in one dossier and reports a
 * RevalidateDocumentResult.
 */
namespace Brateria.Dossiers.Abstractions;

public interface IRestoreRevalidatedDocumentStateService
{
    Task<RevalidateDocumentResult> RestoreAsync(IReadOnlyCollection<Guid> documentIds, int dossierId,
        CancellationToken cancellationToken);
}
