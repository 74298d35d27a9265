/*
 * Contract that restores the given document ids within one dossier and returns no result.
 */
namespace Brateria.Dossiers.Abstractions;

public interface IDocumentRestoreService
{
    Task Restore(List<Guid> documentIds, int dossierId);
}
