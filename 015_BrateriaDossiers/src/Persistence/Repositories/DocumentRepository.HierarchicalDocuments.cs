/*
 * Builds the filtered, sorted and paged document listing for one dossier, and loads documents by
 * id together with their children or files. GetDocumentQuery composes one shared filter chain.
 * GetHierarchicalDocumentsByDossierIdAsync sorts and pages that query through SortDocuments, then
 * BuildDocumentHierarchy sets each returned document's Level. The total count comes from the
 * unsorted, unpaged query. The by-id lookups reuse SortDocuments and
 * BuildDocumentsByIdsIncludingFilesQuery.
 */
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Dossiers.Persistence.Context;

namespace Brateria.Dossiers.Persistence.Repositories;

internal sealed partial class DocumentRepository : IDocumentRepository {
    /// <summary>
    /// The base filters drop deleted documents, deduplication removals, imports still pending
    /// without an error, and failed child documents that belong to a transaction. Each optional
    /// argument then adds another condition that must also hold.
    /// </summary>
    private IQueryable<Document> GetDocumentQuery(int dossierId, Guid? subsetId = null, string? searchTerm = null, List<DocumentState>? states = null, List<string>? tags = null, List<Guid>? subsets = null, bool? isRemoved = null, bool onlyWithPageComments = false, bool includeSystemNoteSearch = false) {
        IQueryable<Document> query = _dossierDbContext.Documents
            .Where(d => d.DossierId == dossierId)
            .Where(d => d.IsRemovedWithDeduplication != true)
            .Where(d => d.IsDeleted != true)
            .Where(d => d.IsRemovedWithDeduplication != true)
            .Where(d => !(d.ErrorState == null && d.State == DocumentState.ImportPending))
            .Where(d => !(d.ErrorState == DocumentState.Failure && d.ParentDocumentId != null && d.TransactionId != null))
            .Include(doc => doc.Subsets);

        if (subsetId.HasValue) {
            query = query.Where(d => d.Subsets.Any(s => s.Id == subsetId.Value));
        }

        // Requested states are split by whether they appear in _processStates or _errorStates. A
        // document is judged on its ErrorState if set, otherwise its ProcessState if set,
        // otherwise State. When isRemoved is true, removed documents are added regardless of
        // state; otherwise they are excluded.
        if (states is { Count: > 0 }) {
            List<DocumentState> processStates = states.Where(x => _processStates.Contains(x)).ToList();
            List<DocumentState> errorStates = states.Where(x => _errorStates.Contains(x)).ToList();

            query = (isRemoved == true
                ? query.Where(d => (d.ErrorState != null && errorStates.Contains(d.ErrorState.Value))
                                   || (d.ErrorState == null && d.ProcessState != null && processStates.Contains(d.ProcessState.Value))
                                   || (d.ErrorState == null && d.ProcessState == null && states.Contains(d.State))
                                   || d.IsRemoved)
                : query.Where(d => ((d.ErrorState != null && errorStates.Contains(d.ErrorState.Value))
                                    || (d.ErrorState == null && d.ProcessState != null && processStates.Contains(d.ProcessState.Value))
                                    || (d.ErrorState == null && d.ProcessState == null && states.Contains(d.State)))
                                   && !d.IsRemoved));
        }
        else if (isRemoved == true) {
            query = query.Where(d => d.IsRemoved);
        }

        if (!string.IsNullOrWhiteSpace(searchTerm)) {
            // Wrapping the term in % makes LIKE a contains match, so "inv" matches
            // "2023_invoice.pdf".
            string searchPattern = $"%{searchTerm.Trim()}%";

            // A numeric term also matches DocumentId exactly, so "42" finds document 42 as well as
            // names containing 42. This branch searches Comment even on removed documents, while
            // the text branch uses CommentFromRemoving for those.
            if (int.TryParse(searchTerm, out int searchInt)) {
                query = query.Where(d => EF.Functions.Like(d.FileName, searchPattern)
                                         || (d.Comment != null && EF.Functions.Like(d.Comment, searchPattern))
                                         || d.DocumentId == searchInt
                                         || (includeSystemNoteSearch && d.SystemNote != null && EF.Functions.Like(d.SystemNote, searchPattern)));
            }
            else {
                query = query.Where(d => EF.Functions.Like(d.FileName, searchPattern)
                                         || (!d.IsRemoved && d.Comment != null && EF.Functions.Like(d.Comment, searchPattern))
                                         || (d.IsRemoved && d.CommentFromRemoving != null && EF.Functions.Like(d.CommentFromRemoving, searchPattern))
                                         || (includeSystemNoteSearch && d.SystemNote != null && EF.Functions.Like(d.SystemNote, searchPattern)));
            }
        }

        if (tags is { Count: > 0 }) {
            // The pattern requires the "<|>" delimiter on both sides of the tag, so tag "a" does
            // not match a stored "ab". A document matching any one requested tag passes.
            query = query.Where(d => d.TagsRaw != null && tags.Any(tag => EF.Functions.Like(d.TagsRaw, "%<|>" + tag + "<|>%")));
        }

        if (subsets is { Count: > 0 }) {
            query = query.Where(d => d.Subsets.Any(s => subsets.Contains(s.Id)));
        }

        if (onlyWithPageComments) {
            // This is a correlated subquery: only documents with at least one page comment in this
            // dossier remain.
            query = query.Where(d => _dossierDbContext.PageComments
                .Any(c => c.DossierId == dossierId && c.DocumentId == d.Id));
        }

        // Documents with an archive extension or no extension are kept only if zip-related, or if
        // queued, processing or errored within a transaction.
        return query
            .Where(d => (d.OriginalFileExtension != null && !_archiveExtensions.Contains(d.OriginalFileExtension))
                     || d.IsZipRelatedToDoc
                     || ((d.ProcessState == DocumentState.Queued || d.ProcessState == DocumentState.Processing || d.ErrorState.HasValue)
                         && d.TransactionId != null))
            .Where(d => d.IsRemovedWithDeduplication != true);
    }

    public async Task<(IReadOnlyCollection<Document> Items, int TotalCount)> GetHierarchicalDocumentsByDossierIdAsync(
        int dossierId,
        Guid? subsetId = null,
        string? searchTerm = null,
        List<DocumentState>? states = null,
        List<string>? tags = null,
        List<Guid>? subsets = null,
        bool? sortAscending = null,
        bool? isRemoved = null,
        string? orderByFieldName = null,
        int page = 0,
        int pageSize = 10,
        bool onlyWithPageComments = false,
        bool includeSystemNoteSearch = false
    ) {
        IQueryable<Document> query = GetDocumentQuery(dossierId, subsetId, searchTerm, states, tags, subsets, isRemoved, onlyWithPageComments, includeSystemNoteSearch);
        // A null sortAscending sorts ascending.
        IQueryable<Document> orderedQuery = SortDocuments(query, orderByFieldName, sortAscending ?? true);

        // Any non-null filter argument counts as searching, even an empty list or a blank term.
        // This decides how BuildDocumentHierarchy computes levels.
        bool isSearching = searchTerm != null || states != null || tags != null || subsets != null || isRemoved == true || subsetId.HasValue;

        // The page number is zero-based: page 2 with pageSize 10 skips 20 rows.
        List<Document> documents = await orderedQuery
            .Skip(page * pageSize)
            .Take(pageSize)
            .ToListAsync();

        List<Document> hierarchicalDocs = BuildDocumentHierarchy(documents, isSearching);

        // The count is taken on the unpaged query, so it reports all matches, not just this page.
        int totalCount = await query.CountAsync();

        return (hierarchicalDocs, totalCount);
    }

    /// <summary>
    /// Without a search, Level is the number of dots in HierarchyString, so "3.7.12" gives 2. While
    /// searching, the level comes from a non-deleted parent on the same page, or 0 if there is
    /// none. A parent listed later on the page contributes whatever Level it held at that moment.
    /// </summary>
    private static List<Document> BuildDocumentHierarchy(List<Document> documents, bool isSearching) {
        List<Document> hierarchicalDocs = [];

        foreach (Document document in documents) {
            if (!isSearching) {
                document.Level = document.HierarchyString.Split(".").Length - 1;
            } else {
                Document? parent = documents.SingleOrDefault(x => x.Id == document.ParentDocumentId && !x.IsDeleted);
                document.Level = parent != null ? parent.Level + 1 : 0;
            }

            hierarchicalDocs.Add(document);
        }

        return hierarchicalDocs;
    }

    /// <summary>
    /// Removed and deleted documents are skipped, and ChildDocuments is loaded for each match.
    /// </summary>
    public async Task<ICollection<Document>> GetDocumentsByIdsIncludingChildren(IEnumerable<Guid> documentIds, int dossierId) {
        return await _dossierDbContext.Documents
            .Where(d => documentIds.Contains(d.Id) && d.IsRemoved != true && d.IsDeleted != true &&  d.DossierId == dossierId)
            .Include(document => document.ChildDocuments)
            .ToListAsync();
    }

    /// <summary>
    /// Only documents with IsRemoved false are returned. The next method keeps removed ones too.
    /// </summary>
    public async Task<ICollection<Document>> GetDocumentsByIdsIncludingFiles(IEnumerable<Guid> documentIds, int dossierId, string orderByFieldName, bool orderAscending) {
        return await SortDocuments(BuildDocumentsByIdsIncludingFilesQuery(documentIds, dossierId).Where(document => document.IsRemoved == false), orderByFieldName, orderAscending).ToListAsync();
    }

    public async Task<ICollection<Document>> GetDocumentsByIdsIncludingFilesIncludingRemoved(IEnumerable<Guid> documentIds, int dossierId, string orderByFieldName, bool orderAscending) {
        return await SortDocuments(BuildDocumentsByIdsIncludingFilesQuery(documentIds, dossierId), orderByFieldName, orderAscending).ToListAsync();
    }
}
