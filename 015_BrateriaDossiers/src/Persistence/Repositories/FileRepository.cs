/*
 * Reads, adds, updates and deletes the file rows attached to documents through the dossiers
 * database context. Reads filter by document id, by file type or by page. Adds and range updates
 * go through the change tracker and SaveChangesAsync. Deletes run at once as set-based
 * ExecuteDeleteAsync statements that skip the tracker, so File entities already tracked by the
 * same context keep their old state after a delete.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Dossiers.Persistence.Context;
using File = Brateria.Dossiers.Domain.Entities.File;

namespace Brateria.Dossiers.Persistence.Repositories;

[ScopedLifetime]
internal sealed class FileRepository(IDossiersDbContext dossierDbContext) : IFileRepository
{
    private readonly IDossiersDbContext _dossierDbContext = dossierDbContext;

    /// <summary>
    /// Returns null when the document has no file of that type.
    /// </summary>
    public async Task<File> GetFileByDocumentIdAndFileTypeIncludingDocumentAsync(Guid documentId, FileType fileType)
    {
        // Include loads the owning Document with the file, so callers can read it without a second
        // query. There is no OrderBy, so if more than one file matches, the database picks which
        // one is returned.
        return await _dossierDbContext.Files
            .Include(f => f.Document)
            .FirstOrDefaultAsync(f => f.DocumentId == documentId && f.FileType == fileType);
    }

    /// <summary>
    /// Documents without files are absent from the dictionary.
    /// </summary>
    public async Task<Dictionary<Guid, List<File>>> GetFilesByDocumentIdsAsync(IEnumerable<Guid> ids)
    {
        // The ids are copied into a list once, so the sequence is enumerated only once, and EF
        // Core translates Contains on it into an SQL IN list.
        var idList = ids.ToList();
        var files = await _dossierDbContext.Files
            .Where(f => idList.Contains(f.DocumentId))
            .ToListAsync();

        // Grouping runs in memory after the load. For example, ids A and B, where only A has two
        // files, give one entry, A, holding those two files.
        return files.GroupBy(f => f.DocumentId).ToDictionary(g => g.Key, g => g.ToList());
    }

    public async Task<Dictionary<Guid, List<File>>> GetFilesByDocumentIdsAsync(IEnumerable<FileType> filesToInclude, IEnumerable<Guid> ids)
    {
        var idList = ids.ToList();
        // Both filters must match. An empty type list matches no row, so the result is an empty
        // dictionary.
        var types = filesToInclude.ToList();
        var files = await _dossierDbContext.Files
            .Where(f => idList.Contains(f.DocumentId) && types.Contains(f.FileType))
            .ToListAsync();

        return files.GroupBy(f => f.DocumentId).ToDictionary(g => g.Key, g => g.ToList());
    }

    public async Task<Guid> CreateFileAsync(File file)
    {
        // SaveChangesAsync writes the row at once, and file.Id is read only after the save, when
        // the key is set.
        _dossierDbContext.Files.Add(file);
        await _dossierDbContext.SaveChangesAsync();

        return file.Id;
    }

    public async Task DeleteFilesByDocumentIdAsync(Guid documentId)
    {
        // The DELETE is sent straight away, without SaveChangesAsync.
        await _dossierDbContext.Files
            .Where(f => f.DocumentId == documentId)
            .ExecuteDeleteAsync();
    }

    public async Task<IEnumerable<Guid>> DeleteFilesByDocumentIdsAsync(IEnumerable<Guid> documentIds)
    {
        var idList = documentIds.ToList();
        // files stays an unexecuted query. It runs twice: first to read the ids, then as the
        // DELETE. The ids are read first because ExecuteDeleteAsync returns only a row count.
        var files = _dossierDbContext.Files.Where(f => idList.Contains(f.DocumentId));
        var fileIds = await files.Select(f => f.Id).ToListAsync();

        await files.ExecuteDeleteAsync();

        return fileIds;
    }

    public async Task<IEnumerable<File>> GetAllFilesByDocumentIdAsync(Guid documentId)
    {
        // Like the single-file lookup, this loads each file's Document with it.
        return await _dossierDbContext.Files
            .Include(f => f.Document)
            .Where(f => f.DocumentId == documentId)
            .ToListAsync();
    }

    /// <summary>
    /// Pages are zero-based and ordered by id, so consecutive pages do not overlap.
    /// </summary>
    public async Task<List<File>> GetFilesToCompress(int page, int pageSize)
    {
        // For example, page 2 with pageSize 100 skips 200 rows and returns rows 201 to 300 in id
        // order.
        return await _dossierDbContext.Files
            .OrderBy(f => f.Id)
            .Skip(page * pageSize)
            .Take(pageSize)
            .ToListAsync();
    }

    public async Task UpdateRange(IEnumerable<File> files)
    {
        // UpdateRange marks every given file as Modified, so all of its columns are written in the
        // single save that follows.
        _dossierDbContext.Files.UpdateRange(files);
        await _dossierDbContext.SaveChangesAsync();
    }

    public async Task<int> Count(Expression<Func<File, bool>> query)
    {
        // The expression is translated to SQL, so it may use only members EF Core can translate.
        return await _dossierDbContext.Files.CountAsync(query);
    }
}
