/*
 * Reads and updates a dossier's documents through the repository's shared EF Core context. Most
 * reads skip documents flagged IsDeleted, and many also limit results to one dossier. Updates rely
 * on the context's change tracking and are committed with SaveChangesAsync. Both file-listing
 * methods load only files whose type is not excluded, then call PopulateDossierStatusHistoryAsync
 * on the result before returning it.
 */
namespace Brateria.Dossiers.Persistence.Repositories;

using Microsoft.EntityFrameworkCore;

using Brateria.Common.Crosscutting.Extensions;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;

using ExceptionMessages = Brateria.Dossiers.Resources.ExceptionMessages;

internal sealed partial class DocumentRepository : IDocumentRepository
{
    /// <summary>
    /// Builds the query without running it: non-deleted documents of the given dossier whose Id is
    /// in the list, with Files and ChildDocuments loaded.
    /// </summary>
    private IQueryable<Document> BuildDocumentsByIdsIncludingFilesQuery(IEnumerable<Guid> documentIds, int dossierId)
    {
        // Turns the ids into a list so the sequence is read only once and EF can translate
        // Contains as a list of values.
        var ids = documentIds.ToList();

        return _dossierDbContext.Documents
            .Where(document => ids.Contains(document.Id))
            .Where(document => document.DossierId == dossierId)
            .Where(document => document.IsDeleted == false)
            .Include(document => document.Files)
            .Include(document => document.ChildDocuments);
    }

    /// <summary>
    /// Finds the group through GetDocumentByIdAsync, which has no dossier filter. It then returns
    /// every group member in the dossier that has HasSimilars set and is not deleted, removed or
    /// removed with deduplication, which can include the starting document itself.
    /// </summary>
    public async Task<IReadOnlyCollection<Document>> GetDocumentsBySimilarityGroupIdsAsync(Guid documentId, int dossierId)
    {
        var doc = await this.GetDocumentByIdAsync(documentId);
        var groupId = doc.SimilarityGroupId;

        return await _dossierDbContext.Documents.Where(d => d.SimilarityGroupId == groupId && d.IsDeleted != true && d.HasSimilars == true && d.IsRemoved != true && d.IsRemovedWithDeduplication != true && d.DossierId == dossierId).Include(document => document.ChildDocuments).ToListAsync();
    }

    /// <summary>
    /// Returns only documents flagged IsRemoved, with parent and children loaded, ordered by the
    /// numeric DocumentId rather than the Guid Id.
    /// </summary>
    public async Task<ICollection<Document>> GetRemovedDocumentsByIdsAsync(IEnumerable<Guid> documentIds, int dossierId)
    {
        return await _dossierDbContext.Documents
            .Where(d => documentIds.Contains(d.Id) && d.IsRemoved == true && d.DossierId == dossierId && d.IsDeleted != true)
            .Include(document => document.ChildDocuments)
            .Include(document => document.ParentDocument)
            .OrderBy(document => document.DocumentId)
            .ToListAsync();
    }

    /// <summary>
    /// Returns null when the document is missing or deleted. The result is tracked, so later
    /// changes to it are written by SaveChangesAsync.
    /// </summary>
    public async Task<Document?> GetDocumentByIdAsync(Guid documentId)
    {
        return await _dossierDbContext.Documents
            .Include(d => d.Subsets)
            .FirstOrDefaultAsync(d => d.Id == documentId && d.IsDeleted != true);
    }

    /// <summary>
    /// Has no dossier filter, and the result is not ordered to match the input ids.
    /// </summary>
    public async Task<List<Document>> GetDocumentsByIdsAsync(IEnumerable<Guid> documentIds)
    {
        return await _dossierDbContext.Documents.Include(d => d.Subsets).Where(d => documentIds.Contains(d.Id) && d.IsDeleted != true).ToListAsync();
    }

    /// <summary>
    /// Looks at non-deleted documents of this dossier only.
    /// </summary>
    public async Task<bool> HasChild(Guid documentId, int dossierId) => await _dossierDbContext.Documents.Where(x => x.DossierId == dossierId && x.IsDeleted != true).AnyAsync(x => x.ParentDocumentId == documentId);

    public async Task UpdateDocumentTagsAsync(Guid documentId, string[] tags)
    {
        // A missing or deleted document raises KeyNotFoundException before anything is changed.
        var document = await this.GetDocumentByIdAsync(documentId)
                       ?? throw new KeyNotFoundException(ExceptionMessages.DocumentWithIdDoesNotExistAnymore.FormatWith(documentId));

        // The document is tracked, so this assignment is enough for the save below to store the
        // new tags.
        document.TagsRaw = CreateTag(tags);

        await _dossierDbContext.SaveChangesAsync();
    }

    public async Task<IEnumerable<Document?>> GetAllDocumentsFromParentId(Guid parentId)
    {
        return await _dossierDbContext.Documents.Where(d => d.ParentDocumentId == parentId && d.IsDeleted != true).ToListAsync();
    }

    public async Task UpdateDocumentAsync(Document document)
    {
        // Update attaches the entity and the entities reachable from it as modified, so untracked
        // instances are also written.
        _dossierDbContext.Documents.Update(document);
        await _dossierDbContext.SaveChangesAsync();
    }

    public async Task UpdateDocumentsAsync(IEnumerable<Document> documents)
    {
        _dossierDbContext.Documents.UpdateRange(documents);
        await _dossierDbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Commits every pending change tracked by the context, including changes to documents loaded
    /// by earlier calls.
    /// </summary>
    public async Task UpdateDocuments() => await _dossierDbContext.SaveChangesAsync();

    public async Task<int> GetNextChildOrderIndexAsync(int parentDocumentId, int dossierId)
    {
        // Matches the parent by its numeric DocumentId, not by its Guid Id.
        var childrenCount = await _dossierDbContext.Documents.Where(d => d.DossierId == dossierId).Where(d => d.ParentDocument.DocumentId == parentDocumentId).CountAsync();

        // The new child is not stored yet, so it comes after the existing ones: none gives 1, 3 give 4.
        return childrenCount + 1;
    }

    public async Task<string[]> GetUsedDocumentTagsByDossierIdAsync(int dossierId)
    {
        var tagArrays = await _dossierDbContext.Documents.Where(d => d.DossierId == dossierId && d.IsDeleted != true && d.TagsRaw != null).Select(d => d.Tags).Distinct().ToListAsync();

        // Distinct compares tags case-sensitively, while the sort ignores case. For example, tag
        // sets {"b","A"} and {"a"}, read in that order, give A, a, b.
        return tagArrays.SelectMany(d => d).Distinct().OrderBy(t => t, StringComparer.OrdinalIgnoreCase).ToArray();
    }

    public async Task<IReadOnlyCollection<Document>> GetDocumentsWithFilesByDocumentIdsExcludingFileTypes(
        IEnumerable<Guid> ids,
        IEnumerable<FileType> excludedFileTypes)
    {
        var idList = ids.ToList();
        // First pass: loads non-deleted documents that have no transaction, with all of their
        // files, to decide which documents to keep.
        var documentsFromDb = await _dossierDbContext.Documents
                                            .Where(d => d.IsDeleted != true)
                                            .Where(d => idList.Contains(d.Id))
                                            .Where(x => x.TransactionId == null)
                                            .Include(d => d.Subsets)
                                            .Include(d => d.Dossier)
                                            .Include(d => d.Files)
                                            // Untracked, so the filtered file include below is not
                                            // filled up with these files.
                                            .AsNoTracking()
                                            .ToListAsync();

        // Drops a document only if it is Saved and has a file of an excluded type or an
        // IntermediateAnonymized file. For example, a Saved document with an excluded file is
        // dropped, while a Locked document with the same file is kept.
        var documents = documentsFromDb
            .Where(d => d.State != DocumentState.Saved
                        || d.State == DocumentState.Locked
                        || !d.Files.Any(f => excludedFileTypes.Contains(f.FileType) || f.FileType == FileType.IntermediateAnonymized))
            .ToList();

        var finalDocuments = new List<Document>();
        foreach (var doc in documents)
        {
            // Loads each kept document again, tracked, with only its non-excluded files and its
            // Dossier. This runs one query per document, and Subsets are not loaded here.
            var finalDoc = await _dossierDbContext.Documents
                .Include(d => d.Files.Where(f => !excludedFileTypes.Contains(f.FileType)))
                .Include(d => d.Dossier)
                .FirstOrDefaultAsync(d => d.Id == doc.Id);

            // A document that no longer exists by this second query is skipped.
            if (finalDoc != null)
            {
                finalDocuments.Add(finalDoc);
            }
        }

        var documentsById = finalDocuments.ToDictionary(doc => doc.Id);
        // Puts the results back in the caller's id order. Repeated ids repeat the document: ids
        // [B, A, B] give [B, A, B].
        var orderedDocuments = idList.Where(id => documentsById.ContainsKey(id)).Select(id => documentsById[id]).ToList();

        await this.PopulateDossierStatusHistoryAsync(orderedDocuments);
        return orderedDocuments;
    }

    public async Task<IReadOnlyCollection<Document>> GetDocumentsWithFilesByDossierIdExcludingFileTypes(
        int dossierId,
        IEnumerable<FileType> excludedFileTypes,
        string? orderByFieldName = null,
        bool sortAscending = true)
    {
        // Keeps documents that are not deleted and not removed with deduplication, and that have
        // no transaction unless they carry an error state. A document must have an original
        // extension, and archive extensions pass only when the document has both an error state
        // and a transaction.
        var documentQuery =
            _dossierDbContext.Documents
                .Where(d => d.DossierId == dossierId)
                .Where(d => d.IsDeleted != true)
                .Where(x => x.IsRemovedWithDeduplication != true)
                .Where(x => x.TransactionId == null || x.ErrorState != null)
                .Include(doc => doc.Subsets)
                .Include(d => d.Dossier)
                .Include(d => d.Files.Where(f => !excludedFileTypes.Contains(f.FileType)))
                .Where(d => d.OriginalFileExtension != null
                            && (!_archiveExtensions.Contains(d.OriginalFileExtension)
                                || (d.ErrorState != null && d.TransactionId != null)));

        // SortDocuments applies the ordering selected by the field name and direction before the
        // query runs.
        var result = await SortDocuments(documentQuery, orderByFieldName, sortAscending)
            .ToListAsync();

        await this.PopulateDossierStatusHistoryAsync(result);

        return result;
    }
}
