/*
 * Holds the removal, restore and lookup operations of the document repository, all working through
 * the shared `_dossierDbContext`. Removal and restore load tracked documents, change their flags,
 * recurse into `ChildDocuments` and then call `SaveChangesAsync`. `MarkDocumentsDeleted` instead
 * issues a direct bulk update. Documents are also grouped by `DocumentHash` to find duplicates,
 * tagged with transaction ids and linked through stored pairwise similarity scores. Private
 * helpers load dossier status history in one batch and build sorted queries, and a paged filter
 * query supports full-text search.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Dossiers.Domain.ValueObjects;
using Brateria.Dossiers.Persistence.Context;

namespace Brateria.Dossiers.Persistence.Repositories;

internal sealed partial class DocumentRepository : IDocumentRepository
{
    /// <summary>
    /// Gives every distinct dossier referenced by the documents its status history, using a single
    /// database query instead of one per dossier.
    /// </summary>
    private async Task PopulateDossierStatusHistoryAsync(IEnumerable<Document> documents)
    {
        // Duplicates are collapsed by Id and the first instance is kept, so if two documents hold
        // different instances of the same dossier, only the first instance gets `StatusHistory`
        // assigned.
        var dossiers = documents
            .Select(document => document.Dossier)
            .Where(dossier => dossier != null)
           .Cast<Dossier>()
           .GroupBy(dossier => dossier.Id)
           .Select(group => group.First())
           .ToList();

        // No referenced dossiers means there is nothing to load, so the database round trip is
        // skipped.
        if (dossiers.Count == 0)
        {
            return;
        }

        var dossierIds = dossiers.Select(dossier => dossier.Id).ToList();

        // Sorting happens in SQL before the in-memory `GroupBy`, which keeps source order within
        // groups, so each dossier's list runs from the oldest to the newest `StartDateUtc`. The
        // rows are loaded untracked.
        var historyLookup = (await _dossierDbContext.DossierStatusHistory
            .Where(history => dossierIds.Contains(history.DossierId))
            .OrderBy(history => history.StartDateUtc)
            .AsNoTracking()
            .ToListAsync())
            .GroupBy(history => history.DossierId)
            .ToDictionary(group => group.Key, group => group.ToList() as ICollection<DossierStatusHistory>);

        foreach (var dossier in dossiers)
        {
            // Dossiers with no history rows get an empty collection rather than null.
            dossier.StatusHistory = historyLookup!.GetValueOrDefault(dossier.Id) ?? [];
        }
    }

    /// <summary>
    /// With no field name, documents sort by `OrderIndex` and then `HierarchyString`. Otherwise
    /// they sort by a field of their `RootDocument`, and `HierarchyString` always breaks ties
    /// ascending, even when the main order is descending. Unknown field names throw
    /// `ArgumentOutOfRangeException`.
    /// </summary>
    private static IQueryable<Document> SortDocuments(IQueryable<Document> baseQuery, string? orderByFieldName, bool sortAscending)
    {
        if (orderByFieldName == null)
        {
            return sortAscending
                ? baseQuery.OrderBy(d => d.OrderIndex).ThenBy(d => d.HierarchyString)
                : baseQuery.OrderByDescending(d => d.OrderIndex).ThenBy(d => d.HierarchyString);
        }

        // Loads the root document along with each result, since every named sort key is read from
        // it.
        baseQuery = baseQuery.Include(x => x.RootDocument);

        // Documents without a root use a fallback key: the current UTC time for dates, an empty
        // string for text, 0 for numbers. For example, sorting ascending by `PageCountEnd` puts a
        // rootless document (key 0) before roots with positive page counts.
        baseQuery = sortAscending
                ? orderByFieldName switch
                {
                    "OriginalFileCreationDate" => baseQuery.OrderBy(x => x.RootDocument != null ? x.RootDocument.OriginalFileCreationDate : DateTime.UtcNow)
                                                        .ThenBy(d => d.HierarchyString),
                    "FileName" => baseQuery.OrderBy(x => x.RootDocument != null ? x.RootDocument.FileName : "")
                                        .ThenBy(d => d.HierarchyString),
                    "PageCountEnd" => baseQuery.OrderBy(x => x.RootDocument != null ? x.RootDocument.PageCountEnd : 0)
                                            .ThenBy(d => d.HierarchyString),
                    "UploadedAt" => baseQuery.OrderBy(x => x.RootDocument != null ? x.RootDocument.UploadedAt : DateTime.UtcNow)
                                            .ThenBy(d => d.HierarchyString),
                    "DocumentId" => baseQuery.OrderBy(x => x.RootDocument != null ? x.RootDocument.DocumentId : 0)
                                            .ThenBy(d => d.HierarchyString),
                    "Tags" => baseQuery.OrderBy(x => x.RootDocument != null && x.RootDocument.TagsRaw != null && x.RootDocument.TagsRaw.Length != 0 ? x.RootDocument.TagsRaw : "")
                                        .ThenBy(d => d.HierarchyString),
                    "Comment" => baseQuery.OrderBy(x => x.RootDocument != null ? x.RootDocument.Comment : "")
                                            .ThenBy(d => d.HierarchyString),
                    _ => throw new ArgumentOutOfRangeException(nameof(orderByFieldName)),
                }
                : orderByFieldName switch
                {
                    "OriginalFileCreationDate" => baseQuery.OrderByDescending(x => x.RootDocument != null ? x.RootDocument.OriginalFileCreationDate : DateTime.UtcNow)
                                                        .ThenBy(d => d.HierarchyString),
                    "FileName" => baseQuery.OrderByDescending(x => x.RootDocument != null ? x.RootDocument.FileName : "")
                                        .ThenBy(d => d.HierarchyString),
                    "PageCountEnd" => baseQuery.OrderByDescending(x => x.RootDocument != null ? x.RootDocument.PageCountEnd : 0)
                                            .ThenBy(d => d.HierarchyString),
                    "UploadedAt" => baseQuery.OrderByDescending(x => x.RootDocument != null ? x.RootDocument.UploadedAt : DateTime.UtcNow)
                                            .ThenBy(d => d.HierarchyString),
                    "DocumentId" => baseQuery.OrderByDescending(x => x.RootDocument != null ? x.RootDocument.DocumentId : 0)
                                            .ThenBy(d => d.HierarchyString),
                    "Tags" => baseQuery.OrderByDescending(x => x.RootDocument != null && x.RootDocument.TagsRaw != null && x.RootDocument.TagsRaw.Length != 0 ? x.RootDocument.TagsRaw : "")
                                        .ThenBy(d => d.HierarchyString),
                    "Comment" => baseQuery.OrderByDescending(x => x.RootDocument != null ? x.RootDocument.Comment : "")
                                                .ThenBy(d => d.HierarchyString),
                    _ => throw new ArgumentOutOfRangeException(nameof(orderByFieldName)),
                };
        return baseQuery;
    }

    /// <summary>
    /// Soft-removes the documents and, depth first, all their descendants. Each recursion level
    /// loads its own documents and saves on its own. For a parent with two children, the nested
    /// call marks and saves both children before the parent is marked and saved.
    /// </summary>
    public async Task MarkDocumentsAsRemovedAsync(IEnumerable<Guid> documentIds, int dossierId, string? refusalGround = null, string? comment = null)
    {
        var documents = await GetDocumentsByIdsIncludingChildren(documentIds, dossierId);
        // Stays false when no documents are loaded, for example with an empty id list, so no save
        // is issued.
        var doMark = false;
        foreach (var document in documents)
        {
            if (document.ChildDocuments != null && document.ChildDocuments.Count != 0)
            {
                var childIds = document.ChildDocuments.Select(d => d.Id);
                await MarkDocumentsAsRemovedAsync(childIds, dossierId, refusalGround, comment);
            }

            document.IsRemoved = true;
            // Null arguments leave any earlier removal comment or refusal ground in place instead
            // of clearing it.
            if (comment != null)
            {
                document.CommentFromRemoving = comment;
            }

            if (refusalGround != null)
            {
                document.RefusalGroundsFromRemoving = refusalGround;
            }

            doMark = true;
        }

        if (doMark)
        {
            await _dossierDbContext.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Physically deletes every document of the dossier. `RemoveRange` enumerates the query, marks
    /// the loaded entities as deleted, and the save issues the deletes.
    /// </summary>
    public async Task DeleteDocumentsByDossierId(int dossierId)
    {
        _dossierDbContext.Documents.RemoveRange(_dossierDbContext.Documents.Where(d => d.DossierId == dossierId));

        await _dossierDbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Reverses removal for the removed documents among the given ids, then recurses into their
    /// children. Each document is reset before its children are processed. Because nested calls
    /// save on the same context, they also persist changes already made at outer levels.
    /// </summary>
    public async Task RestoreDocumentsAsync(IEnumerable<Guid> documentIds, int dossierId)
    {
        var documents = await GetRemovedDocumentsByIdsAsync(documentIds, dossierId);
        var anyChanged = false;
        foreach (var d in documents)
        {
            // A document whose parent is still removed cannot come back on its own. The exception
            // is a parent removed with deduplication, which does not block the restore.
            if (d.ParentDocument is { IsRemoved: true, IsRemovedWithDeduplication: not true }){
                throw new AggregateException($"Document with id {d.Id} Can not be restored because parent is removed.");
            }
            d.IsRemoved = false;
            d.CommentFromRemoving = null;
            d.RefusalGroundsFromRemoving = null;

            // Anonymized documents return to `Saved` when restored, while other states are kept.
            if (d.State == DocumentState.Anonymized)
            {
                d.State = DocumentState.Saved;
            }

            anyChanged = true;
            if (d.ChildDocuments != null && d.ChildDocuments.Count != 0)
            {
                var childIds = d.ChildDocuments.Select(d => d.Id);
                await RestoreDocumentsAsync(childIds, dossierId);
            }

        }

        if (anyChanged)
        {
            await _dossierDbContext.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Reads the hash of the document found by id alone, then returns other documents in the given
    /// dossier with the same hash that are neither removed nor deleted, with their `Subsets`
    /// loaded. A missing source document throws `KeyNotFoundException`.
    /// </summary>
    public async Task<IReadOnlyCollection<Document>> GetDuplicateDocumentsAsync(Guid documentId, int dossierId)
    {
        var doc = await GetDocumentByIdAsync(documentId) ?? throw new KeyNotFoundException($"document with {documentId} does not exist (anymore)");
        var hash = doc.DocumentHash;
        return await _dossierDbContext.Documents
            .Where(d => d.DocumentHash == hash && d.Id != documentId && d.IsRemoved != true && d.IsDeleted != true
                                               && d.DossierId == dossierId)
            .Include(d => d.Subsets)
            .ToListAsync();
    }

    /// <summary>
    /// Loads the document by id, overwrites its hash and saves. A missing document throws
    /// `KeyNotFoundException`.
    /// </summary>
    public async Task UpdateDocumentHash(Guid documentId, string hash, int dossierId)
    {
        var doc = await GetDocumentByIdAsync(documentId) ?? throw new KeyNotFoundException($"document with Id {documentId} does not exist anymore");
        doc.DocumentHash = hash;
        await _dossierDbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Assigns a fresh transaction id and saves it. The call is refused only for a child document
    /// (`ParentDocumentId` set) that already has a `TransactionId` and no `ErrorState`. Top-level
    /// documents and documents with an error state get their old id replaced.
    /// </summary>
    public async Task<Guid> CreateTransaction(Guid documentId, int dossierId)
    {
        var dbDocument = await GetDocumentByIdAsync(documentId) ?? throw new Common.Crosscutting.Exceptions.RequiredPropertyIsNullException("dbDocument");
        if (dbDocument.TransactionId != null && dbDocument.ParentDocumentId != null && dbDocument.ErrorState == null)
        {
            throw new InvalidOperationException($"{documentId}-{dossierId} Still has a transactionId this transaction either needs to be restored or the transaction needs to be finished");
        }

        var transactionId = Guid.NewGuid();
        dbDocument.TransactionId = transactionId;
        await _dossierDbContext.SaveChangesAsync();
        return transactionId;
    }

    /// <summary>
    /// Returns every document tagged with the transaction id that is not flagged deleted. A null
    /// `IsDeleted` counts as not deleted.
    /// </summary>
    public async Task<IReadOnlyCollection<Document>> GetAllDocumentsFromTransaction(Guid transactionId)
    {
        return await _dossierDbContext.Documents.Where(d => d.TransactionId == transactionId && d.IsDeleted != true).ToListAsync();
    }

    /// <summary>
    /// Runs one UPDATE statement in the database, bypassing the change tracker. No save is needed,
    /// but entities already tracked keep their old `IsDeleted` value.
    /// </summary>
    public async Task MarkDocumentsDeleted(IEnumerable<Guid> documentsToDelete)
    {
        await _dossierDbContext.Documents.Where(d => documentsToDelete.Contains(d.Id)).ExecuteUpdateAsync(docs =>
            docs.SetProperty(d => d.IsDeleted, d => true));
    }

    /// <summary>
    /// Flags the document as having an email cluster. It returns quietly when the document is
    /// missing, belongs to another dossier or is deleted.
    /// </summary>
    public async Task SetHasEmailCluster(Guid documentId, int dossierId)
    {
        var document = await _dossierDbContext.Documents.Where(d => d.DossierId == dossierId && d.Id == documentId && d.IsDeleted != true).FirstOrDefaultAsync();
        if (document == null)
        {
            return;
        }
        document.HasEmailCluster = true;
        await _dossierDbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Inserts or updates a similarity score for a pair of documents. `FindAsync` checks tracked
    /// entities before querying and receives the two ids as composite key values in the order
    /// given.
    /// </summary>
    public async Task UpdateDocumentSimilarities(Guid docAId, Guid docBId, double similarityScore, int dossierId)
    {
        var existingPair = await _dossierDbContext.DocumentSimilarity.FindAsync(docAId, docBId);

        if (existingPair == null)
        {
            var newPair = new DocumentSimilarity
            {
                DocA = docAId,
                DocB = docBId,
                SimilarityScore = similarityScore,
                DossierId = dossierId
            };
            _dossierDbContext.DocumentSimilarity.Add(newPair);
        }
        else
        {
            existingPair.SimilarityScore = similarityScore;
        }

        await _dossierDbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Returns the partner of each pair containing the root, whichever side the root is stored on.
    /// Rows (R, X, 0.9) and (Y, R, 0.7) give [(X, 0.9), (Y, 0.7)]. No order is applied.
    /// </summary>
    public async Task<List<(Guid DocumentId, double SimilarityScore)>> GetSimilaritiesForDocumentAsync(Guid rootDocId, int dossierId)
    {
        var query = _dossierDbContext.DocumentSimilarity
            .Where(s => s.DossierId == dossierId && (s.DocA == rootDocId || s.DocB == rootDocId));

        var similarPairs = await query.Select(s => new
        {
            PartnerId = s.DocA == rootDocId ? s.DocB : s.DocA,
            Score = s.SimilarityScore
        }).ToListAsync();

        var results = similarPairs
            .Select(s => (s.PartnerId, s.Score))
            .ToList();

        return results;
    }

    /// <summary>
    /// Returns one page of documents that are not removed, not deleted and not in a duplicate-page
    /// state, newest upload first, with `RootDocument` loaded. `page` is zero-based, so page 2 with
    /// size 10 skips 20 rows.
    /// </summary>
    public async Task<IReadOnlyCollection<Document>> GetAllFaultyDocumentsAsync(int page = 0, int pageSize = 10, string? searchTerm = null, List<DocumentState> states = null,
                    List<DocumentState> processStates = null, List<DocumentState> errorStates = null, List<Guid>? virtualTenantIds = null,
                    List<Guid>? idpTenantIds = null)
    {
        // Null filter lists become empty lists, so the query can test `Count` and `Any` on them.
        // An empty list means that filter is skipped.
        states ??= [];
        processStates ??= [];
        errorStates ??= [];
        virtualTenantIds ??= [];
        idpTenantIds ??= [];
        // The error-state filter also passes documents with no error state, and the owner filter
        // passes documents without an `OriginalOwnerId`. File names and root comments are searched
        // with the german text configuration after `Unaccent`, while root tags use the default
        // configuration without it.
        return await _dossierDbContext.Documents
        .Where(x =>
            // Not removed
            (x.IsRemoved == null || x.IsRemoved == false) &&
            // Not Deleted
            (x.IsDeleted == null || x.IsDeleted == false) &&
            // Not Duplicate Pages
            x.State != DocumentState.DupPages &&
            x.State != DocumentState.DupPagesRelevant &&
            x.State != DocumentState.DupPagesDeleted &&
            // Has State Filter
            (states.Count == 0 || states.Contains(x.State)) &&
            // Has Process State Filter
            (processStates.Count == 0 || (x.ProcessState.HasValue && processStates.Contains(x.ProcessState.Value))) &&
            // Has Error State Filter
            (errorStates.Count == 0 || !x.ErrorState.HasValue || errorStates.Contains(x.ErrorState.Value)) &&
            // Has Tenant Filter
            (!virtualTenantIds.Any() || virtualTenantIds.Contains(x.Dossier.Tenant.ExternalId)) &&
            (!idpTenantIds.Any() || x.OriginalOwnerId == null || idpTenantIds.Contains(x.OriginalOwnerId.Value)) &&
            // Has FileName or Tags or Comment
            (string.IsNullOrEmpty(searchTerm) ||
                EF.Functions.ToTsVector("german", EF.Functions.Unaccent(x.FileName ?? "")).Matches(
                    EF.Functions.PlainToTsQuery("german", EF.Functions.Unaccent(searchTerm))) ||
                 (x.RootDocument != null && x.RootDocument.TagsRaw != null  && EF.Functions.ToTsVector(x.RootDocument.TagsRaw).Matches(EF.Functions.PlainToTsQuery(searchTerm))) ||
                 (x.RootDocument != null && x.RootDocument.Comment != null  && EF.Functions.ToTsVector("german", EF.Functions.Unaccent(x.RootDocument.Comment)).Matches(EF.Functions.PlainToTsQuery("german", EF.Functions.Unaccent(searchTerm)))))
        )
        .OrderByDescending(x => x.UploadedAt)
        .Include(x => x.RootDocument)
        .Skip(page * pageSize)
        .Take(pageSize).ToListAsync();
    }
}
