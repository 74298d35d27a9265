/*
 * Internal Entity Framework Core context contract that exposes one DbSet per stored entity type,
 * along with the Database facade, SaveChangesAsync and two raw-query helpers. Code that depends on
 * this interface rather than on a concrete context can query and change every set and then persist
 * through one SaveChangesAsync call, whose int result it returns.
 */
using Brateria.Dossiers.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Brateria.Dossiers.Domain.ValueObjects;

namespace Brateria.Dossiers.Persistence.Context;
internal interface IDossiersDbContext
{
    DatabaseFacade Database { get; }
    DbSet<Domain.Entities.Dossier> Dossiers { get; }
    DbSet<Domain.Entities.DossierStatusHistory> DossierStatusHistory { get; }
    DbSet<Domain.Entities.Document> Documents { get; }
    DbSet<Domain.Entities.File> Files { get; }
    DbSet<Domain.Entities.Subset> Subsets { get; }
    DbSet<Domain.Entities.User> Users { get; }
    DbSet<Domain.Entities.Tenant> Tenants { get; }
    DbSet<MetricDossier> MetricsDossier { get; }
    DbSet<Email> Emails { get; }
    DbSet<Log> Logs { get; }
    DbSet<Group> Groups { get; }
    DbSet<DocumentSimilarity> DocumentSimilarity { get; }
    DbSet<PageComment> PageComments { get; }
    /// <summary>
    /// The property name differs from its entity type: InventoryListConfigs holds
    /// Domain.Entities.Inventory, while the matching items set holds InventoryListConfigItem.
    /// </summary>
    DbSet<Domain.Entities.Inventory> InventoryListConfigs { get; }
    DbSet<InventoryListConfigItem> InventoryListConfigItems { get; }
    DbSet<ExportFileNameSetting> ExportFileNameSettings { get; }
    DbSet<DossierExport> DossierExports { get; }     
    DbSet<PendingNotification> PendingNotifications { get; }
    DbSet<DocumentActivity> DocumentActivities { get; }
    DbSet<DocumentRecord> DocumentRecords { get; }
    DbSet<DocumentStats> DocumentStats { get; }

    DbSet<Domain.Entities.DossierStats> DossierStats { get; }

    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes raw query text and returns an IQueryable of TResultType, which must be a reference
    /// type, so further LINQ operators can be composed onto the result.
    /// </summary>
    IQueryable<TResultType> CustomQuery<TResultType>(string query) where TResultType : class;

    /// <summary>
    /// Async variant that also takes a dictionary from string keys to converter functions, each
    /// turning one object value into another while results are mapped to TResultType.
    /// </summary>
    Task<IQueryable<TResultType>> CustomGetQueryAndMap<TResultType>(string query, IDictionary<string, Func<object, object>> customValueMappers) where TResultType : class;    
}
