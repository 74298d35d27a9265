/*
 * Contract that permanently deletes the subsets that belong to one dossier.
 */
namespace Brateria.Dossiers.Abstractions;

public interface ISubsetDeletionService
{
    Task PermanentlyDeleteSubsetsByDossierId(int dossierId);
}
