/*
 * Reads and creates system files that are stored on disk, identified by external Guid.
 */
namespace Brateria.Files.Repository;

using Brateria.Files.DbModel;

public interface ISystemFileRepository
{
    Task<DiskSystemFile?> GetDiskSystemFileAsync(Guid fileFileExternalId);
    Task CreateDiskSystemFileAsync(DiskSystemFile file);
}
