using Microsoft.EntityFrameworkCore;
using Brateria.Files.DbModel;

namespace Brateria.Files.Context;

/// <summary>
/// EF Core context for the "Files" schema; tables and schema come from the attributes on the
/// DbModel classes.
/// </summary>
internal sealed class FilesDbContext(DbContextOptions<FilesDbContext> options) : DbContext(options), IFilesDbContext
{
    public DbSet<DatabaseFile> DatabaseFiles => Set<DatabaseFile>();
    public DbSet<DiskFile> DiskFiles => Set<DiskFile>();
    public DbSet<DiskSystemFile> DiskSystemFiles => Set<DiskSystemFile>();
    public DbSet<DatabaseSystemFile> DatabaseSystemFiles => Set<DatabaseSystemFile>();
    public DbSet<User> Users => Set<User>();
    public DbSet<Tenant> Tenants => Set<Tenant>();
}
