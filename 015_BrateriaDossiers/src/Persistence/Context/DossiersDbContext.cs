/*
 * Entity Framework Core context for the dossier domain. It exposes sets for dossiers, documents,
 * files, users, exports, notifications and stats, and builds its model in OnModelCreating through
 * a fixed sequence of static helpers. The first helper turns database cascades in the "Dossiers"
 * schema into client-side cascades. Later helpers add indexes, delimiter-joined string conversions
 * for collection properties, named many-to-many join tables, document parent and root links, and
 * restrict-delete user links. Two raw-SQL entry points follow: one composes over a mapped set, the
 * other fills objects from a data reader by reflection and attaches them to the change tracker.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.ValueObjects;
using Brateria.Dossiers.Persistence.Comparers;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using File = Brateria.Dossiers.Domain.Entities.File;

namespace Brateria.Dossiers.Persistence.Context;

/// <summary>
/// Options arrive through the primary constructor and are passed straight to DbContext, so provider
/// and connection come entirely from the caller's registration.
/// </summary>
internal sealed class DossiersDbContext(DbContextOptions<DossiersDbContext> options)
    : DbContext(options), IDossiersDbContext
{
    public DbSet<Dossier> Dossiers => Set<Dossier>();
    public DbSet<DossierStatusHistory> DossierStatusHistory => Set<DossierStatusHistory>();
    public DbSet<Document> Documents => Set<Document>();
    public DbSet<File> Files => Set<File>();
    public DbSet<Subset> Subsets => Set<Subset>();
    public DbSet<User> Users => Set<User>();
    public DbSet<Tenant> Tenants => Set<Tenant>();
    public DbSet<MetricDossier> MetricsDossier => Set<MetricDossier>();
    public DbSet<Email> Emails => Set<Email>();
    public DbSet<Log> Logs => Set<Log>();
    public DbSet<DocumentSimilarity> DocumentSimilarity => Set<DocumentSimilarity>();
    public DbSet<Group> Groups => Set<Group>();
    /// <summary>
    /// Sets declared as settable auto-properties are assigned by DbContext when it is constructed,
    /// so the default! initializer only silences the nullable warning; the expression-bodied sets
    /// call Set&lt;T&gt;() on every access instead.
    /// </summary>
    public DbSet<Inventory> InventoryListConfigs { get; set; } = default!;
    public DbSet<InventoryListConfigItem> InventoryListConfigItems { get; set; } = default!;
    public DbSet<PageComment> PageComments => Set<PageComment>();
    public DbSet<ExportFileNameSetting> ExportFileNameSettings { get; set; } = default!;
    public DbSet<DossierExport> DossierExports => Set<DossierExport>();
    public DbSet<PendingNotification> PendingNotifications => Set<PendingNotification>();
    public DbSet<DocumentActivity> DocumentActivities { get; set; } = default!;
    public DbSet<DocumentRecord> DocumentRecords { get; set; } = default!;
    public DbSet<DocumentStats> DocumentStats { get; set; } = default!;
    public DbSet<DossierStats> DossierStats { get; set; } = default!;

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        // The faulty-document search compares file names and comments without accents.
        modelBuilder.HasPostgresExtension("unaccent");

        // Runs before the other helpers, so it only sees cascades that conventions or attributes
        // produced up to this point; a cascade set explicitly later, such as the inventory items
        // one, keeps its database-level delete.
        PreventDatabaseCascadeDeletes(modelBuilder);
        AddTagsSplitConversion(modelBuilder);
        AddRefusalGroundsSplitConversion(modelBuilder);
        AddNotificationUserIdSplitConversion(modelBuilder);
        AddNamingJoinTables(modelBuilder);
        AddConstraints(modelBuilder);
        AddSelfReferences(modelBuilder);
        AddInventoryContext(modelBuilder);
        AddFileNameSettingConstraint(modelBuilder);
        AddDossierExportConfiguration(modelBuilder);
        AddDossierStatusHistoryConfiguration(modelBuilder);
        AddStatsConfiguration(modelBuilder);
    }

    private static void PreventDatabaseCascadeDeletes(ModelBuilder modelBuilder)
    {
        // Only entity types whose schema is "Dossiers" are touched, and ownership links are
        // skipped because owned types are stored and deleted as part of their owner.
        foreach (var foreignKey in modelBuilder.Model
                    .GetEntityTypes().Where(entityType => entityType.GetSchema() == "Dossiers")
                    .SelectMany(t => t.GetForeignKeys())
                    .Where(fk => !fk.IsOwnership && fk.DeleteBehavior == DeleteBehavior.Cascade))
        {
            // With ClientCascade the database constraint carries no cascade; EF deletes dependents
            // only if they are tracked when the principal is removed, and untracked dependent rows
            // make the delete fail on the constraint.
            foreignKey.DeleteBehavior = DeleteBehavior.ClientCascade;
        }
    }

    /// <summary>
    /// Two document trees are wired here: Document gets a parent/children pair plus a root link,
    /// and DocumentRecord gets the same shape with both links set to Restrict so a referenced
    /// record can't be deleted.
    /// </summary>
    public static void AddSelfReferences(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Document>()
                    .HasOne<Document>(e => e.ParentDocument)
                    .WithMany(e => e.ChildDocuments)
                    .HasForeignKey(d => d.ParentDocumentId);
        // The root link has no inverse and no explicit foreign key, so EF conventions decide the
        // key column and, for this type, the delete behaviour.
        modelBuilder.Entity<Document>()
                    .HasOne<Document>(e => e.RootDocument);

        modelBuilder.Entity<DocumentRecord>()
                    .HasOne<DocumentRecord>(e => e.ParentDocument)
                    .WithMany(e => e.ChildDocuments)
                    .HasForeignKey(d => d.ParentDocumentId)
                    .OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity<DocumentRecord>()
                    .HasOne<DocumentRecord>(e => e.RootDocument)
                    .WithMany()
                    .HasForeignKey(d => d.RootDocumentId)
                    .OnDelete(DeleteBehavior.Restrict);
    }

    private static void AddConstraints(ModelBuilder modelBuilder)
    {
        // A case id can belong to one dossier only; inserting a second dossier with the same
        // CaseId fails at the database.
        modelBuilder.Entity<Dossier>()
            .HasIndex(e => e.CaseId)
            .IsUnique();

        // DocumentId must be unique within a dossier but may repeat across dossiers.
        modelBuilder.Entity<Document>()
            .HasIndex(e => new { e.DossierId, e.DocumentId })
            .IsUnique();

        modelBuilder.Entity<Document>()
            .HasIndex(e => new { e.DossierId, e.IsDeleted });

        // Partial index: rows with a null TransactionId are left out. The quoted identifier uses
        // PostgreSQL syntax, matching the unaccent extension above.
        modelBuilder.Entity<Document>()
            .HasIndex(e => e.TransactionId)
            .HasFilter("\"TransactionId\" IS NOT NULL");

        // Not unique, so several documents in one dossier may share a hash; the index only speeds
        // lookups by dossier and hash.
        modelBuilder.Entity<Document>()
            .HasIndex(e => new { e.DossierId, e.DocumentHash });

        modelBuilder.Entity<Document>()
            .HasIndex(e => new
            {
                e.RootDocumentId
            });

        modelBuilder.Entity<Document>()
            .HasIndex(e => new
            {
                e.ParentDocumentId
            });

        modelBuilder.Entity<File>()
            .HasIndex(e => e.DocumentId);

        modelBuilder.Entity<Email>()
            .HasIndex(e => new { e.DocumentId, e.DossierId });

        modelBuilder.Entity<DocumentRecord>()
            .HasIndex(e => new { e.DossierId, e.DocumentHash });

        modelBuilder.Entity<DocumentRecord>()
            .HasIndex(e => new
            {
                e.RootDocumentId
            });

        modelBuilder.Entity<DocumentRecord>()
            .HasIndex(e => new
            {
                e.ParentDocumentId
            });

        modelBuilder.Entity<MetricDossier>()
            .HasIndex(e => e.DossierId);
    }

    /// <summary>
    /// Shared delimiter for every collection-to-string conversion below. For example,
    /// ["urgent","tax"] is stored as "urgent&lt;|&gt;tax". Empty items are dropped on read, so
    /// ["a","","b"] comes back as ["a","b"]. An empty array is stored as an empty string and reads
    /// back empty, while null stays null.
    /// </summary>
    private const string _separator = "<|>";

    private static void AddTagsSplitConversion(ModelBuilder modelBuilder)
    {
        // The value comparer is what EF uses to snapshot the array and detect changes to it;
        // without one, changing elements in place would not be saved.
        modelBuilder.Entity<Dossier>()
            .Property(e => e.Tags)
            .HasConversion(
                t => t == null ? null : string.Join(_separator, t),
                t => t == null ? null : t.Split(_separator, StringSplitOptions.RemoveEmptyEntries),
                new TagsValueComparer());

        // No conversion here: TagsRaw holds the joined string exactly as stored in the "Tags"
        // column.
        modelBuilder.Entity<Document>()
            .Property(e => e.TagsRaw).HasColumnName("Tags");

        modelBuilder.Entity<Subset>()
            .Property(e => e.Tags)
            .HasConversion(
                t => t == null ? null : string.Join(_separator, t),
                t => t == null ? null : t.Split(_separator, StringSplitOptions.RemoveEmptyEntries),
                new TagsValueComparer());
    }
    private static void AddNotificationUserIdSplitConversion(ModelBuilder modelBuilder)
    {
        // Guids are joined with their default text form and parsed back one by one. A stored piece
        // that isn't a valid Guid makes Guid.Parse throw when the row is materialized.
        modelBuilder.Entity<PendingNotification>()
            .Property(e => e.UserIds)
            .HasConversion(
                v => v != null ? string.Join(_separator, v) : null,
                v => v != null
                    ? v.Split(_separator, StringSplitOptions.RemoveEmptyEntries)
                       .Select(s => Guid.Parse(s))
                       .ToList()
                    : null,
                new GuidListValueComparer());
    }

    private static void AddInventoryContext(ModelBuilder modelBuilder)
    {
        // Keyed by ConfigId, and the unique DossierId index allows at most one inventory
        // configuration per dossier.
        modelBuilder.Entity<Inventory>(e =>
        {
            e.HasKey(x => x.ConfigId);

            e.HasIndex(x => x.DossierId).IsUnique();

            e.HasOne<Dossier>();

            // Deleting a configuration removes its items in the database too, because this
            // explicit Cascade is set after the cascade conversion has already run.
            e.HasMany(x => x.Items)
                .WithOne(i => i.Config)
                .HasForeignKey(i => i.ConfigId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<InventoryListConfigItem>(e =>
        {
            e.HasKey(x => x.ConfigItemId);

            // Not unique: two items of one configuration may share a SortOrder.
            e.HasIndex(x => new { x.ConfigId, x.SortOrder });

            e.Property(x => x.HeaderName).HasMaxLength(200).IsRequired();
        });
    }

    private static void AddFileNameSettingConstraint(ModelBuilder modelBuilder)
    {
        // One-to-one with the foreign key on ExportFileNameSetting.DossierId; IsRequired means a
        // setting can't exist without its dossier.
        modelBuilder.Entity<Dossier>()
                    .HasOne(e => e.ExportFileNameSetting)
                    .WithOne(e => e.Dossier)
                    .HasForeignKey<ExportFileNameSetting>(e => e.DossierId)
                    .IsRequired();
    }

    private static void AddDossierExportConfiguration(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<DossierExport>(entity =>
        {
            entity.HasKey(e => e.Id);
            entity.HasIndex(e => new { e.TenantId, e.DossierId });
            entity.HasIndex(e => e.Status);

            entity.Property(e => e.OrderByFieldName).HasMaxLength(255);
            entity.Property(e => e.FileName).HasMaxLength(255);
            entity.Property(e => e.DownloadPath).HasMaxLength(1024);
            entity.Property(e => e.ErrorMessage).HasMaxLength(4000);

            // Restrict on both links means a dossier or tenant that still has export rows can't be
            // deleted until those rows are removed.
            entity.HasOne(e => e.Dossier)
                  .WithMany()
                  .HasForeignKey(e => e.DossierId)
                  .OnDelete(DeleteBehavior.Restrict);

            entity.HasOne(e => e.Tenant)
                  .WithMany()
                  .HasForeignKey(e => e.TenantId)
                  .OnDelete(DeleteBehavior.Restrict);
        });
    }

    private static void AddDossierStatusHistoryConfiguration(ModelBuilder modelBuilder)
    {
        // The dossier's StatusHistory property is kept out of the model, so history rows are
        // reached through their own set by DossierId; the composite index serves per-dossier
        // lookups by start date.
        modelBuilder.Entity<Dossier>()
                    .Ignore(e => e.StatusHistory);

        modelBuilder.Entity<DossierStatusHistory>(entity =>
        {
            entity.HasKey(e => e.Id);
            entity.HasIndex(e => e.DossierId);
            entity.HasIndex(e => new { e.DossierId, e.StartDateUtc });

            entity.HasOne(e => e.CreatedByUser)
                  .WithMany()
                  .HasForeignKey(e => e.CreatedByUserId)
                  .OnDelete(DeleteBehavior.Restrict);
        });
    }

    private static void AddRefusalGroundsSplitConversion(ModelBuilder modelBuilder)
    {
        // Same delimiter scheme as tags, so a refusal ground containing "<|>" would come back
        // split into two entries.
        modelBuilder.Entity<Document>()
            .Property(e => e.RefusalGrounds)
            .HasConversion(
                r => r == null ? null : string.Join(_separator, r),
                r => r == null ? null : r.Split(_separator, StringSplitOptions.RemoveEmptyEntries),
                new RefusalGroundsValueComparer());
    }

    private static void AddNamingJoinTables(ModelBuilder modelBuilder)
    {
        // Fixes the join table names instead of the convention-generated ones, so each
        // many-to-many pair maps to an X_ table.
        modelBuilder.Entity<Subset>()
                    .HasMany(e => e.Documents)
                    .WithMany(e => e.Subsets)
                    .UsingEntity("X_Subset_Document");

        modelBuilder.Entity<Dossier>()
            .HasOne(d => d.CreatedByUser)
            .WithMany(u => u.CreatedDossiers)
            .HasForeignKey(d => d.CreatedByUserId)
            .OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity<Dossier>()
            .HasOne(d => d.RemovedByUser)
            .WithMany()
            .HasForeignKey(d => d.RemovedByUserId)
            .OnDelete(DeleteBehavior.Restrict);

        modelBuilder.Entity<Dossier>()
             .HasMany(e => e.AssignedUsers)
             .WithMany(e => e.AssignedDossiers)
             .UsingEntity("X_User_Dossier");

        modelBuilder.Entity<Dossier>()
             .HasMany(d => d.Groups)
             .WithMany(g => g.AssignedDossiers)
             .UsingEntity("X_Group_Dossier");

        // Composite key on the pair, so (A,B) and (B,A) count as different rows.
        modelBuilder.Entity<DocumentSimilarity>()
             .HasKey(ds => new { ds.DocA, ds.DocB });
    }

    private static void AddStatsConfiguration(ModelBuilder modelBuilder)
    {
        // Keyed by the dossier id and never generated, so the caller must set DossierId before
        // saving.
        modelBuilder.Entity<DossierStats>()
                    .HasKey(ds => ds.DossierId);

        modelBuilder.Entity<DossierStats>()
                    .Property(ds => ds.DossierId)
                    .ValueGeneratedNever();

        modelBuilder.Entity<DossierStats>()
                    .HasOne<User>(ds => ds.CreatedByUser)
                    .WithMany()
                    .HasForeignKey(ds => ds.CreatedByUserId)
                    .OnDelete(DeleteBehavior.Restrict);

        modelBuilder.Entity<DossierStats>()
                    .HasOne<User>(ds => ds.RemovedByUser)
                    .WithMany()
                    .HasForeignKey(ds => ds.RemovedByUserId)
                    .OnDelete(DeleteBehavior.Restrict);

        modelBuilder.Entity<DossierStats>()
                    .Ignore(ds => ds.Documents);

        modelBuilder.Entity<DocumentStats>()
                    .HasKey(ds => ds.Id);

        modelBuilder.Entity<DocumentStats>()
                    .Ignore(ds => ds.Dossier);

        modelBuilder.Entity<DocumentStats>()
                    .HasIndex(ds => ds.DossierId);

        modelBuilder.Entity<DocumentStats>()
                    .HasOne<User>(ds => ds.UploadedByUser)
                    .WithMany()
                    .HasForeignKey(ds => ds.UploadedByUserId)
                    .OnDelete(DeleteBehavior.Restrict);
    }

    /// <summary>
    /// The SQL text is passed to FromSqlRaw as given, with no parameters; TResultType must be in
    /// the model, and further LINQ composes onto the SQL.
    /// </summary>
    public IQueryable<TResultType> CustomQuery<TResultType>(string query) where TResultType : class
    {
        return Set<TResultType>().FromSqlRaw(query);
    }

    /// <summary>
    /// Runs the SQL through a raw command and copies each column into the public property of the
    /// same name, ignoring case. A value is passed through the mapper registered under the property
    /// name when there is one. Each row becomes a tracked, unchanged entity.
    /// </summary>
    public async Task<IQueryable<TResultType>> CustomGetQueryAndMap<TResultType>(string query, IDictionary<string, Func<object, object>> customValueMappers) where TResultType : class
    {
        var retVal = new List<TResultType>();

        await using var command = Database.GetDbConnection().CreateCommand();
        command.CommandText = query;

        // The connection is opened through the Database facade rather than on the command's
        // connection, so EF knows it is open.
        await Database.OpenConnectionAsync();

        await using var reader = await command.ExecuteReaderAsync();

        var properties = typeof(TResultType).GetTypeInfo().GetProperties(BindingFlags.Public | BindingFlags.Instance);
        // Column names are read once, before any rows, and reused for every row.
        var columnNames = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();

        while (await reader.ReadAsync())
        {
            // Passing true allows a non-public parameterless constructor; a type without one makes
            // this throw.
            var entity = Activator.CreateInstance(typeof(TResultType), true) as TResultType;

            foreach (var property in properties)
            {
                // Properties with no matching column, and columns with no matching property, are
                // skipped.
                if (columnNames.Contains(property.Name, StringComparer.OrdinalIgnoreCase))
                {
                    var value = reader[property.Name];

                    // A database null leaves the property at its constructed default and bypasses
                    // the mapper.
                    if (value != DBNull.Value)
                    {
                        // Mapper lookup uses the dictionary's own key comparer and the exact
                        // property name. An unmapped value whose type doesn't fit the property
                        // makes SetValue throw.
                        if (customValueMappers.TryGetValue(property.Name, out var mapper))
                        {
                            value = mapper(value);
                        }
                        property.SetValue(entity, value);
                    }
                }
            }

            if (entity is not null)
            {
                retVal.Add(entity);
                // Attach requires an entity type in the model; two rows with the same key, or a
                // key already tracked, make it throw.
                Attach(entity);
            }
        }

        // The result is an in-memory list, so any further LINQ on it runs on the client, not in
        // SQL.
        return retVal.AsQueryable();
    }
}
