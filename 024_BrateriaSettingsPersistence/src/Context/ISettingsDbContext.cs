/*
 * Gives callers the settings entity sets and an asynchronous save without exposing the concrete
 * context, so they can query tenants, dossier and subset statuses and tags, and three workflow
 * kinds.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Settings.Domain.Entities;

namespace Brateria.Settings.Persistence.Context;

internal interface ISettingsDbContext
{
    DbSet<Tenant> Tenants { get; }
    DbSet<DossierUserStatus> DossierUserStatuses { get; }
    DbSet<DossierTag> DossierTags { get; }
    DbSet<SubsetUserStatus> SubsetUserStatuses { get; }
    DbSet<SubsetTag> SubsetTags { get; }
    DbSet<AnonymizeWorkflow> AnonymizeWorkflows { get; }
    DbSet<UnpackDocumentsWorkflow> UnpackDocumentsWorkflows { get; }
    DbSet<ExportWorkflow> ExportWorkflows { get; }

    /// <summary>
    /// Resolves to the number of state entries written, as DbContext.SaveChangesAsync does.
    /// </summary>
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
