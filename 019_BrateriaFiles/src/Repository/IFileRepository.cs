/*
 * Data access for stored files, keyed by external Guid ids, with parallel operations for
 * disk-backed and database-backed files. Single lookups return null when nothing matches.
 */
namespace Brateria.Files.Repository;

using Brateria.Files.DbModel;

/// <summary>
/// Collection queries return read-only collections rather than nullable results.
/// </summary>
public interface IFileRepository
{
    Task<DatabaseFile?> GetDatabaseFileAsync(Guid fileExternalId);
    Task<DiskFile?> GetDiskFileAsync(Guid fileExternalId);
    Task<IReadOnlyCollection<DiskFile>> GetDiskFilesAsync(IEnumerable<Guid> externalIds);
    /// <summary>
    /// Dossiers are identified by int, whereas files use Guid external ids.
    /// </summary>
    Task<IReadOnlyCollection<DiskFile>> GetDiskFilesByDossierIdAsync(int dossierId);
    Task CreateFileAsync(DatabaseFile file);
    Task CreateOrUpdateDatabaseFileAsync(DatabaseFile file);
    Task CreateFileAsync(DiskFile file);
    Task UpdateFileAsync(DiskFile file);
    Task DeleteFileAsync(DiskFile file);
    Task DeleteByDossiersFileIds(IEnumerable<Guid> guids);
    Task DeleteByDossierId(int dossierId);
    /// <summary>
    /// Takes a List rather than an IEnumerable, and by its name returns entities without change
    /// tracking.
    /// </summary>
    Task<IReadOnlyCollection<DiskFile>> GetDiskFilesByExternalIdsAsNoTracking(List<Guid> fileIds);
    /// <summary>
    /// The database-stored counterparts of the disk-file lookups and deletes above, used by the
    /// database file storage.
    /// </summary>
    Task<IReadOnlyCollection<DatabaseFile>> GetDatabaseFilesAsync(IEnumerable<Guid> externalIds);
    /// <summary>
    /// This overload is chosen over the DiskFile one by the argument's type.
    /// </summary>
    Task DeleteFileAsync(DatabaseFile file);
    Task DeleteDatabaseFilesByFileIds(IEnumerable<Guid> guids);
    Task DeleteDatabaseFilesByDossierId(int dossierId);
}
