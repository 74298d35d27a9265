/*
 * Contract that revalidates the given document ids in one dossier and returns the same result type
 * as the restore service.
 */
namespace Brateria.Dossiers.Abstractions;

public interface IRevalidateDocumentService
{
    Task<RevalidateDocumentResult> ReValidateAsync(IReadOnlyCollection<Guid> documentIds, int dossierId, CancellationToken cancellationToken);
}
