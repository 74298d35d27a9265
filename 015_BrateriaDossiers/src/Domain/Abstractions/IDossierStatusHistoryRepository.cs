/*
 * Declares storage for dossier status history: adding an entry, and a parameterless update call.
 */
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Domain.Abstractions;

public interface IDossierStatusHistoryRepository
{
    Task AddStatusHistoryAsync(DossierStatusHistory history);
    Task UpdateDossierStatusHistory();
}
