/*
 * Contract that deletes the dossier with the given integer id and returns no result.
 */
namespace Brateria.Dossiers.Abstractions;

public interface IDossierDeletionService
{
    Task Delete(int dossierId);
}
