/*
 * Declares storage for File entities attached to documents. It covers lookup by document and file
 * type, bulk lookups grouped by document id, creation, deletion, paged listing for compression,
 * range updates and counting.
 */
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using System.Linq.Expressions;
using File = Brateria.Dossiers.Domain.Entities.File;

namespace Brateria.Dossiers.Domain.Abstractions;

public interface IFileRepository
{
    Task<File> GetFileByDocumentIdAndFileTypeIncludingDocumentAsync(Guid documentId, FileType fileType);

    Task<Dictionary<Guid, List<File>>> GetFilesByDocumentIdsAsync(IEnumerable<Guid> ids);

    /// <summary>
    /// Overload that also takes the file types to include. Both overloads return files grouped in a
    /// dictionary keyed by document id.
    /// </summary>
    Task<Dictionary<Guid, List<File>>> GetFilesByDocumentIdsAsync(IEnumerable<FileType> filesToInclude,
        IEnumerable<Guid> ids);

    Task<Guid> CreateFileAsync(File file);
    Task DeleteFilesByDocumentIdAsync(Guid documentId);

    /// <summary>
    /// Unlike the single-document delete, this returns a sequence of Guids.
    /// </summary>
    Task<IEnumerable<Guid>> DeleteFilesByDocumentIdsAsync(IEnumerable<Guid> documentIds);

    Task<IEnumerable<File>> GetAllFilesByDocumentIdAsync(Guid documentId);

    Task<List<File>> GetFilesToCompress(int page, int pageSize);

    Task UpdateRange(IEnumerable<File> files);

    /// <summary>
    /// Takes an Expression&lt;Func&lt;File, bool&gt;&gt; rather than a compiled delegate.
    /// </summary>
    Task<int> Count(Expression<Func<File, bool>> query);
}
