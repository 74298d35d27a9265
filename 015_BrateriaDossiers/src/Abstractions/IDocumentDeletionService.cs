/*
 * Contract that first resolves the document ids to delete, starting from root ids in a dossier,
 * and separately deletes all documents of a dossier permanently.
 */
namespace Brateria.Dossiers.Abstractions;

public interface IDocumentDeletionService
{
    Task<IEnumerable<Guid>> GetDocumentIdsToDelete(IEnumerable<Guid> rootIds, int dossierId);
    Task PermanentlyDeleteDocumentsByDossierId(int dossierId);
}
