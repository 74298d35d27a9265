/*
 * Maps the settings entities to tables in the Settings schema and serves them through the context
 * interface. OnModelCreating runs the base setup first. It then adds discriminators for the
 * Masterdata and Workflow hierarchies, names the tables, and gives two workflow types a shared
 * TenantId column. Next it adds unique keys. It ends by turning cascade deletes into client-side
 * ones, so the database never cascades on its own.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Settings.Domain.Entities;

namespace Brateria.Settings.Persistence.Context;

internal sealed class SettingsDbContext(DbContextOptions<SettingsDbContext> options) : DbContext(options), ISettingsDbContext
{
    /// <summary>
    /// Each getter calls Set&lt;T&gt;(), which returns the context's set for that type rather than
    /// a stored field.
    /// </summary>
    public DbSet<Tenant> Tenants => Set<Tenant>();
    public DbSet<DossierUserStatus> DossierUserStatuses => Set<DossierUserStatus>();
    public DbSet<DossierTag> DossierTags => Set<DossierTag>();
    public DbSet<SubsetUserStatus> SubsetUserStatuses => Set<SubsetUserStatus>();
    public DbSet<SubsetTag> SubsetTags => Set<SubsetTag>();
    public DbSet<AnonymizeWorkflow> AnonymizeWorkflows => Set<AnonymizeWorkflow>();
    public DbSet<UnpackDocumentsWorkflow> UnpackDocumentsWorkflows => Set<UnpackDocumentsWorkflow>();
    public DbSet<ExportWorkflow> ExportWorkflows => Set<ExportWorkflow>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        // The discriminator lets the subtypes of Masterdata share one Masterdata table, and the
        // same holds for Workflow; by default EF stores the entity type name in it.
        modelBuilder.Entity<Masterdata>().HasDiscriminator();
        modelBuilder.Entity<Workflow>().HasDiscriminator();

        ConfigureTables(modelBuilder);

        // Without these mappings, EF gives same-named properties of sibling types in one table
        // distinct column names; here both map to a single TenantId column.
        modelBuilder.Entity<ExportWorkflow>().Property(e => e.TenantId).HasColumnName("TenantId");
        modelBuilder.Entity<AnonymizeWorkflow>().Property(a => a.TenantId).HasColumnName("TenantId");

        AddConstraints(modelBuilder);

        // This step runs last, so it sees every foreign key made by the steps above and by
        // conventions.
        PreventDatabaseCascadeDeletes(modelBuilder);
    }

    private static void ConfigureTables(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Tenant>().ToTable("Tenant", "Settings");
        modelBuilder.Entity<Masterdata>().ToTable("Masterdata", "Settings");
        modelBuilder.Entity<Workflow>().ToTable("Workflow", "Settings");
    }

    private static void AddConstraints(ModelBuilder modelBuilder)
    {
        // No two rows of that type may repeat the same tenant, project, account and workflow ids.
        modelBuilder.Entity<ExportWorkflow>()
            .HasIndex(w => new { w.TenantId, w.ProjectId, w.AccountId, w.WorkflowId })
            .IsUnique();

        modelBuilder.Entity<AnonymizeWorkflow>()
            .HasIndex(w => new { w.TenantId, w.ProjectId, w.AccountId, w.WorkflowId })
            .IsUnique();
    }

    private static void PreventDatabaseCascadeDeletes(ModelBuilder modelBuilder)
    {
        // Ownership keys stay as they are. Any other Cascade key becomes ClientCascade, so EF
        // deletes tracked dependents itself while the database constraint does not cascade.
        var foreignKeys = modelBuilder.Model.GetEntityTypes()
            .SelectMany(t => t.GetForeignKeys())
            .Where(fk => !fk.IsOwnership && fk.DeleteBehavior == DeleteBehavior.Cascade);

        foreach (var fk in foreignKeys)
            fk.DeleteBehavior = DeleteBehavior.ClientCascade;
    }
}
