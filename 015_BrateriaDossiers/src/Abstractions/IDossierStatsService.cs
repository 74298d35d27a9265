/*
 * Contract that performs the Move operation for one dossier id asynchronously.
 */
namespace Brateria.Dossiers.Abstractions;

public interface IDossierStatsService
{
    Task Move(int dossierId);
}
