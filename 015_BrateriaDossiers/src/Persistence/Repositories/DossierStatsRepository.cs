/*
 * Reads and writes DossierStats records through the injected context: one method checks whether a
 * record exists for a dossier id, and the other inserts a record and saves it straight away.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Constants;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Persistence.Context;

namespace Brateria.Dossiers.Persistence.Repositories;

[ScopedLifetime]
internal sealed class DossierStatsRepository(IDossiersDbContext context) : IDossierStatsRepository
{
    public async Task<bool> Exists(int dossierId)
    {
        // Asks the database only whether a matching row exists, without loading it.
        return await context.DossierStats.AnyAsync(dossier => dossier.DossierId == dossierId);
    }

    public async Task AddDossier(DossierStats dossier)
    {
        await context.DossierStats.AddAsync(dossier);
        // The save commits every pending change on the shared context, not just this record.
        await context.SaveChangesAsync();
    }
}
