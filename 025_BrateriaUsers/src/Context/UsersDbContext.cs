using Microsoft.EntityFrameworkCore;
using Brateria.Users.Constants;
using Brateria.Users.DbModel;

namespace Brateria.Users.Context;

/// <summary>
/// Maps identity-provider tenants, virtual tenants, login accounts, users, groups and
/// notifications into the Users schema; cascade deletes are applied by the context, not the
/// database.
/// </summary>
internal sealed class UsersDbContext(DbContextOptions<UsersDbContext> options) : DbContext(options), IUsersDbContext
{
    public DbSet<IdPTenant> IdPTenants => Set<IdPTenant>();
    public DbSet<VirtualTenant> VirtualTenants => Set<VirtualTenant>();
    public DbSet<User> Users => Set<User>();
    public DbSet<IdPUser> IdPUsers => Set<IdPUser>();
    public DbSet<Group> Groups => Set<Group>();
    public DbSet<Notification> Notifications => Set<Notification>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        ConfigureTables(modelBuilder);
        AddRelations(modelBuilder);
        AddConstraints(modelBuilder);

        // Must run last so it also sees the foreign keys added above.
        PreventDatabaseCascadeDeletes(modelBuilder);
    }

    private static void ConfigureTables(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<IdPTenant>(b =>
        {
            b.ToTable("IdPTenant", DatabaseConstants.Schema);
            b.Property(t => t.Name).HasMaxLength(255);
        });

        modelBuilder.Entity<VirtualTenant>(b =>
        {
            b.ToTable("VirtualTenant", DatabaseConstants.Schema);
            b.Property(t => t.Name).HasMaxLength(255);
        });

        modelBuilder.Entity<IdPUser>(b =>
        {
            b.ToTable("IdPUser", DatabaseConstants.Schema);
            b.Property(u => u.UserName).HasMaxLength(255);
            b.Property(u => u.UserUniqueIdentifier).HasMaxLength(255);
        });

        modelBuilder.Entity<User>().ToTable(DatabaseConstants.TableUser, DatabaseConstants.Schema);

        modelBuilder.Entity<Group>(b =>
        {
            b.ToTable("Group", DatabaseConstants.Schema);
            b.Property(g => g.Name).HasMaxLength(255);
            b.Property(g => g.ExternalId).HasMaxLength(255);
        });

        modelBuilder.Entity<Notification>().ToTable("Notification", DatabaseConstants.Schema);
    }

    private static void AddRelations(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<IdPUser>()
            .HasOne(u => u.IdPTenant)
            .WithMany()
            .HasForeignKey(u => u.IdPTenantId);

        modelBuilder.Entity<User>()
            .HasOne(u => u.IdPUser)
            .WithMany(u => u.Users)
            .HasForeignKey(u => u.IdPUserId);

        modelBuilder.Entity<User>()
            .HasOne(u => u.VirtualTenant)
            .WithMany(t => t.Users)
            .HasForeignKey(u => u.VirtualTenantId);

        modelBuilder.Entity<Group>()
            .HasOne(g => g.VirtualTenant)
            .WithMany(t => t.Groups)
            .HasForeignKey(g => g.VirtualTenantId);

        modelBuilder.Entity<Notification>()
            .HasOne(n => n.User)
            .WithMany(u => u.Notifications)
            .HasForeignKey(n => n.UserId);

        // Group membership of login accounts, kept in a link table like the other X_ tables.
        modelBuilder.Entity<IdPUser>()
            .HasMany(u => u.Groups)
            .WithMany(g => g.IdPUsers)
            .UsingEntity(j => j.ToTable("X_IdPUser_Group", DatabaseConstants.Schema));
    }

    private static void AddConstraints(ModelBuilder modelBuilder)
    {
        // One login account per unique identifier within an identity-provider tenant.
        modelBuilder.Entity<IdPUser>()
            .HasIndex(u => new { u.IdPTenantId, u.UserUniqueIdentifier })
            .IsUnique();

        // A login account appears at most once per virtual tenant.
        modelBuilder.Entity<User>()
            .HasIndex(u => new { u.IdPUserId, u.VirtualTenantId })
            .IsUnique();
        modelBuilder.Entity<User>()
            .HasIndex(u => u.VirtualTenantId);

        // The external id of a group is unique only within its virtual tenant.
        modelBuilder.Entity<Group>()
            .HasIndex(g => new { g.VirtualTenantId, g.ExternalId })
            .IsUnique();
    }

    private static void PreventDatabaseCascadeDeletes(ModelBuilder modelBuilder)
    {
        // Ownership links are skipped because owned data must go with its owner, and link tables
        // because their rows must go with either side, as the database deletes them.
        var foreignKeys = modelBuilder.Model.GetEntityTypes()
            .Where(t => !t.IsPropertyBag)
            .SelectMany(t => t.GetForeignKeys())
            .Where(fk => !fk.IsOwnership && fk.DeleteBehavior == DeleteBehavior.Cascade);

        // ClientCascade deletes dependents only when they are tracked by this context; untracked
        // rows are left for the database to reject.
        foreach (var fk in foreignKeys)
            fk.DeleteBehavior = DeleteBehavior.ClientCascade;
    }
}
