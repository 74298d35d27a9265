/*
 * Reads and writes disk-file and database-file records through the shared files context. Every
 * write method calls SaveChangesAsync on its own, so each call is a separate save. Because the
 * context is shared, that save also commits any other changes already pending on the same context.
 * Records are keyed by FileExternalId, and the bulk deletes also use DossierId.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Files.Context;
using Brateria.Files.DbModel;

namespace Brateria.Files.Repository;

[ScopedLifetime]
internal sealed class FileRepository : IFileRepository
{
    private readonly IFilesDbContext _context;

    public FileRepository(IFilesDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// The Contains filter becomes a set-membership query, so an empty id list gives an empty
    /// collection and ids with no row are skipped.
    /// </summary>
    public async Task<IReadOnlyCollection<DiskFile>> GetDiskFilesAsync(IEnumerable<Guid> externalIds)
    {
        return await _context.DiskFiles.Where(f => externalIds.Contains(f.FileExternalId)).ToListAsync();
    }

    public async Task CreateFileAsync(DatabaseFile file)
    {
        _context.DatabaseFiles.Add(file);
        await _context.SaveChangesAsync();
    }
    
    /// <summary>
    /// This is an upsert by FileExternalId. If no row exists, the incoming entity is inserted
    /// whole. If a row exists, only FileContent and ContentType are copied onto it and every other
    /// field keeps its stored value.
    /// </summary>
    public async Task CreateOrUpdateDatabaseFileAsync(DatabaseFile file)
    {
        var existingFile = await GetDatabaseFileAsync(file.FileExternalId);
        
        if (existingFile is null)
        {
            await CreateFileAsync(file);
            return;
        }

        existingFile.FileContent = file.FileContent;
        existingFile.ContentType = file.ContentType;
        
        // The existing row is tracked from the lookup, so the changed properties are detected and
        // written without calling Update.
        await _context.SaveChangesAsync();
    }

    public async Task CreateFileAsync(DiskFile file)
    {
        _context.DiskFiles.Add(file);
        await _context.SaveChangesAsync();
    }

    public async Task UpdateFileAsync(DiskFile file)
    {
        // The stored row is loaded first and only Extension, ContentType and FullName are copied
        // from the argument, so no other field of the incoming object is saved.
        var existingFile = await _context.DiskFiles.Where(f => f.FileExternalId == file.FileExternalId).FirstOrDefaultAsync();

        if (existingFile is null)
        {
            // A missing record throws DbUpdateException instead of inserting one.
            throw new DbUpdateException("File not found");
        }

        existingFile.Extension = file.Extension;
        existingFile.ContentType = file.ContentType;
        existingFile.FullName = file.FullName;
        
        _context.DiskFiles.Update(existingFile);
        
        await _context.SaveChangesAsync();
    }

    public async Task<DatabaseFile?> GetDatabaseFileAsync(Guid fileExternalId)
    {
        return await _context.DatabaseFiles.FirstOrDefaultAsync(f => f.FileExternalId == fileExternalId);
    }

    public async Task<DiskFile?> GetDiskFileAsync(Guid fileExternalId)
    {
        return await _context.DiskFiles.FirstOrDefaultAsync(f => f.FileExternalId == fileExternalId);
    }

    public async Task DeleteFileAsync(DiskFile file)
    {
        _context.DiskFiles.Remove(file);

        await _context.SaveChangesAsync();
    }

    public async Task DeleteByDossiersFileIds(IEnumerable<Guid> guids)
    {
        // RemoveRange enumerates the query, so matching rows are loaded into the context first and
        // then deleted when SaveChangesAsync runs. If no ids match, nothing is removed.
        _context.DiskFiles.RemoveRange(_context.DiskFiles.Where(f => guids.Contains(f.FileExternalId)));
        await _context.SaveChangesAsync();
    }

    public async Task DeleteByDossierId(int dossierId)
    {
        _context.DiskFiles.RemoveRange(_context.DiskFiles.Where(f => f.DossierId == dossierId));
        await _context.SaveChangesAsync();
    }

    public async Task<IReadOnlyCollection<DiskFile>> GetDiskFilesByDossierIdAsync(int dossierId)
    {
        return await _context.DiskFiles.Where(f => f.DossierId == dossierId).ToListAsync();
    }

    /// <summary>
    /// Rows are returned untracked, so later edits to them are not picked up by SaveChangesAsync
    /// unless they are attached again.
    /// </summary>
    public async Task<IReadOnlyCollection<DiskFile>> GetDiskFilesByExternalIdsAsNoTracking(
        List<Guid> fileIds)
    {
        return await _context.DiskFiles
            .AsNoTracking()
            .Where(f => fileIds.Contains(f.FileExternalId))
            .ToListAsync();
    }

    public async Task<IReadOnlyCollection<DatabaseFile>> GetDatabaseFilesAsync(IEnumerable<Guid> externalIds)
    {
        return await _context.DatabaseFiles.Where(f => externalIds.Contains(f.FileExternalId)).ToListAsync();
    }

    public async Task DeleteFileAsync(DatabaseFile file)
    {
        _context.DatabaseFiles.Remove(file);

        await _context.SaveChangesAsync();
    }

    public async Task DeleteDatabaseFilesByFileIds(IEnumerable<Guid> guids)
    {
        _context.DatabaseFiles.RemoveRange(_context.DatabaseFiles.Where(f => guids.Contains(f.FileExternalId)));
        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// As with the disk-file variant, every database file of the dossier is loaded and then deleted
    /// in one save.
    /// </summary>
    public async Task DeleteDatabaseFilesByDossierId(int dossierId)
    {
        _context.DatabaseFiles.RemoveRange(_context.DatabaseFiles.Where(f => f.DossierId == dossierId));
        await _context.SaveChangesAsync();
    }
}
