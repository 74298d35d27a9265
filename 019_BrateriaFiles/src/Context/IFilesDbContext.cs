namespace Brateria.Files.Context;

using Brateria.Files.DbModel;
using Microsoft.EntityFrameworkCore;

/// <summary>
///     IF FOR SOME REASON WHEN ADDING MIGRATIONS WEIRD CODE GETS ADDED RUN THESE COMMANDS TO GET A WIPE OF THE MODEL
///     FROM API PROJECT
///     git reset --hard
///     dotnet ef migrations remove - -project Services/Files/Brateria.Files - -context FilesDbContext - -startup-project
///     Services/Api/Brateria.Api
///     dotnet ef migrations add InitialCreate - -project Services/Files/Brateria.Files - -context FilesDbContext --startup-project
///     Services/Api/Brateria.Api
/// </summary>
internal interface IFilesDbContext
{
    /// <summary>
    /// Files are split into database-stored and disk-stored sets, each with a case-file and a
    /// system-file table.
    /// </summary>
    DbSet<DatabaseFile> DatabaseFiles { get; }
    DbSet<DiskFile> DiskFiles { get; }
    DbSet<DiskSystemFile> DiskSystemFiles { get; }
    DbSet<DatabaseSystemFile> DatabaseSystemFiles { get; }
    DbSet<User> Users { get; }
    DbSet<Tenant> Tenants { get; }
    /// <summary>
    /// Changes made through the sets above are written only when this is called; the result is the
    /// count of affected rows.
    /// </summary>
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
