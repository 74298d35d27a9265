/*
 * Stages status history entities on the context but writes nothing to the database itself. Callers
 * must call UpdateDossierStatusHistory afterwards, in the same scope, to persist them.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Persistence.Context;

namespace Brateria.Dossiers.Persistence.Repositories;

[ScopedLifetime]
internal sealed class DossierStatusHistoryRepository(IDossiersDbContext dossierDbContext) : IDossierStatusHistoryRepository
{
    public async Task AddStatusHistoryAsync(DossierStatusHistory history)
    {
        // Only marks the entity for insertion. It is lost unless a save follows.
        await dossierDbContext.DossierStatusHistory.AddAsync(history);
    }

    public async Task UpdateDossierStatusHistory()
    {
        // Persists every pending change tracked by the context, including changes not made through
        // this class.
        await dossierDbContext.SaveChangesAsync();
    }
}
