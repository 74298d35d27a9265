/*
 * Looks up and inserts system-file records on disk, keyed by ExternalId, through the shared files
 * context.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Files.Context;
using Brateria.Files.DbModel;

namespace Brateria.Files.Repository;

[ScopedLifetime]
internal sealed class SystemFileRepository : ISystemFileRepository
{
    private readonly IFilesDbContext _context;

    public SystemFileRepository(IFilesDbContext context)
    {
        _context = context;
    }

    public async Task<DiskSystemFile?> GetDiskSystemFileAsync(Guid fileExternalId)
    {
        return await _context.DiskSystemFiles.FirstOrDefaultAsync(f => f.ExternalId == fileExternalId);
    }
    
    /// <summary>
    /// The entity is added and saved immediately, which also commits any other pending changes on
    /// the context.
    /// </summary>
    public async Task CreateDiskSystemFileAsync(DiskSystemFile file)
    {
        _context.DiskSystemFiles.Add(file);
        await _context.SaveChangesAsync();
    }
}
