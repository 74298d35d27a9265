/*
 * Declares a stats store that checks whether an entry exists for a dossier id and adds one.
 */
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Domain.Abstractions;

public interface IDossierStatsRepository
{
    Task<bool> Exists(int dossierId);
    Task AddDossier(DossierStats dossier);
}
