/*
 * Handles document locks, lookups and duplicate detection, order-index shifting and the listing of
 * faulty documents, all through the shared _dossierDbContext. Lock release and order shifting
 * write straight to the database. Everything else only reads, and the repository itself makes no
 * writes in those methods. The faulty-document methods all start from one base query,
 * FilterFaultyDocumentsByState. They then apply ApplySearchTermFilter and the same optional list
 * filters, so the page, the count and the dossier-id list are drawn from the same set of rows.
 * GetFaultyDocumentFilterValues reads its option values from that same base set.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Dossiers.Constants;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Dossiers.Persistence.Context;

namespace Brateria.Dossiers.Persistence.Repositories;

internal sealed partial class DocumentRepository : IDocumentRepository
{
    /// <summary>
    /// Clears the lock only when userId holds it. A missing document or a lock held by another user
    /// returns quietly without an error. The change goes through the tracked entity, so
    /// SaveChangesAsync is needed.
    /// </summary>
    public async Task UnlockDocumentUserId(Guid documentId, Guid userId)
    {
        var document = await _dossierDbContext.Documents.FindAsync(documentId);
        if (document == null || document.LockedByUserId != userId)
            return;

        document.LockedByUserId = null;
        await _dossierDbContext.SaveChangesAsync();
    }
    
    public async Task<List<Guid>> UnlockDocumentsUserIdAsync(
        IEnumerable<Guid> documentIds, Guid userId)
    {
        // The ids are read first so the method can return exactly the documents it released.
        // ExecuteUpdateAsync then runs as one set-based statement in the database. It bypasses the
        // change tracker and needs no SaveChangesAsync.
        var affectedIds = await _dossierDbContext.Documents
            .Where(d => documentIds.Contains(d.Id) && d.LockedByUserId == userId)
            .Select(d => d.Id)
            .ToListAsync();

        await _dossierDbContext.Documents
            .Where(d => affectedIds.Contains(d.Id))
            .ExecuteUpdateAsync(s => s
                .SetProperty(d => d.LockedByUserId, d => null));

        return affectedIds;
    }

    /// <summary>
    /// Each requested id is mapped to its root, and the filtered document query is then restricted
    /// by those roots. For example, ids A and B both under root R1 give roots [R1]. With
    /// allDocuments false the result is the R1 hierarchy; with true it is every hierarchy except
    /// R1. Documents whose RootDocumentId is null are dropped in both cases.
    /// </summary>
    public async Task<IReadOnlyCollection<Document>> GetDocumentHierarchyFromDocumentIds(
        List<Guid> documentIds, 
        int dossierId,
        bool allDocuments,
        Guid? subsetId = null,
        string? searchTerm = null,
        List<DocumentState>? states = null,
        List<string>? tags = null,
        List<Guid>? subsets = null,
        string? orderByFieldName = null,
        bool? sortAscending = false,
        bool? isRemoved = null,
        bool onlyWithPageComments = false,
        bool includeSystemNoteSearch = false)
    {
        var docQuery = GetDocumentQuery(
            dossierId, subsetId, searchTerm, states, tags, subsets, isRemoved, 
            onlyWithPageComments, includeSystemNoteSearch);

        var result = new List<Document>();
        var roots = new List<Guid>(); // Keep track of retrieved root documents
        if (documentIds != null!)
        {
            foreach (var docId in documentIds)
            {
                if (result.Any(x => x.Id == docId))
                    continue; // Document is already included as it was a child of a previous requested document

                //find the root of the document
                var rootId = await _dossierDbContext.Documents
                    .Where(x => x.DossierId == dossierId && x.Id == docId)
                    .Select(x => x.RootDocumentId)
                    .FirstOrDefaultAsync();

                // Ids outside the dossier make FirstOrDefaultAsync return null and are ignored,
                // and a root shared by several requested ids is stored only once.
                if (rootId is not null && !roots.Contains((Guid)rootId))
                    roots.Add((Guid) rootId);

            }
        }

        if (allDocuments)
            docQuery = docQuery.Where(x => x.RootDocumentId != null && !roots.Contains((Guid)x.RootDocumentId));
        else
            docQuery = docQuery.Where(x => x.RootDocumentId != null && roots.Contains((Guid)x.RootDocumentId));

        // A null sortAscending sorts ascending here, even though the parameter's default value is
        // false.
        var docs = SortDocuments(docQuery, orderByFieldName, sortAscending ?? true).ToList();
        return BuildDocumentHierarchy(docs, false);
    }

    public async Task<Dictionary<string, List<Document>>> GetDocumentsByHash(
        HashSet<string> hashes, int dossierId)
    {
        // Deleted documents are excluded, and so are zip archives that either are the root of
        // their own hierarchy or stand alone without being related to a document. The result is
        // grouped by hash, and the non-null filter makes the g.Key! safe. Requested hashes with no
        // match in the dossier simply get no key.
        var query = _dossierDbContext.Documents
            .Where(d => d.DocumentHash != null)
            .Where(d => d.IsDeleted != true)
            .Where(d => !(FileExtensionConstants.ZipFileTypes.Contains(d.OriginalFileExtension)
                          && (d.Id == d.RootDocumentId
                              || (d.RootDocumentId == null && d.IsZipRelatedToDoc == false))))
            .Where(d => d.DocumentHash != null && hashes.Contains(d.DocumentHash) && d.DossierId == dossierId)
            .GroupBy(d => d.DocumentHash)
            .ToDictionaryAsync(g => g.Key!, g => g.ToList());

        return await query;
    }

    /// <summary>
    /// Every tag, the first and last included, ends up enclosed by the delimiter on both sides. For
    /// example, ["a","b"] gives "&lt;|&gt;a&lt;|&gt;b&lt;|&gt;". An empty array gives "".
    /// </summary>
    private static string CreateTag(string[] tags)
    {
        if (tags.Length == 0)
            return "";

        var joinedTags = string.Join("<|>", tags);

        return "<|>" + joinedTags + "<|>";
    }

    public Task<List<Document>> GetDocumentsByRootId(Guid rootDocumentId, int dossierId)
    {
        // Returns tracked entities, so changes made to them can be saved through the same context.
        return _dossierDbContext.Documents
            .Where(d => d.RootDocumentId == rootDocumentId && d.DossierId == dossierId && d.IsDeleted != true)
            .ToListAsync();
    }

    public async Task<ICollection<Document>> GetRemovedDocumentsByIdsIncludingRemovedChildrenAsNoTracking(
        IEnumerable<Guid> documentIds, int dossierId)
    {
        // The filtered Include loads only children that are removed, not deleted and in the same
        // dossier. AsNoTracking means edits to the results are not saved.
        return await _dossierDbContext.Documents
            .Where(d => documentIds.Contains(d.Id) && d.IsRemoved && !d.IsDeleted && d.DossierId == dossierId)
            .Include(document => document.ChildDocuments!
                .Where(child => child.IsRemoved && !child.IsDeleted && child.DossierId == dossierId))
            .AsNoTracking()
            .ToListAsync();
    }

    public async Task UpdateDocumentOrderIndices(int dossierId, int finalIndex, int shift)
    {
        // Moves every non-deleted document after finalIndex by shift. For example, finalIndex 5
        // with shift -1 turns indices 6 and 7 into 5 and 6. The update runs at once in the
        // database; SaveChangesAsync afterwards only writes other pending tracked changes.
        await _dossierDbContext.Documents
            .Where(d => d.DossierId == dossierId && d.OrderIndex > finalIndex && d.IsDeleted != true)
            .ExecuteUpdateAsync(s => s
                .SetProperty(d => d.OrderIndex, d => d.OrderIndex + shift));
        await _dossierDbContext.SaveChangesAsync();
    }
    
    private IQueryable<Document> FilterFaultyDocumentsByState()
    {
        // The array is nullable so Contains compares directly against the nullable ErrorState.
        // Documents with a null ErrorState never count as faulty. Documents that are deleted,
        // removed, or in a removed dossier are left out as well.
        DocumentState?[] faultyStates = [DocumentState.Error, DocumentState.Failure];
        return _dossierDbContext.Documents
            .AsNoTracking()
            .Where(d => !d.IsDeleted && !d.IsRemoved && !d.Dossier.IsRemoved
                        && faultyStates.Contains(d.ErrorState));
    }

    private static IQueryable<Document> ApplySearchTermFilter(IQueryable<Document> query, string? searchTerm)
    {
        if (!string.IsNullOrWhiteSpace(searchTerm))
        {
            // The pattern matches the trimmed term anywhere in the field, so "42" becomes "%42%".
            var searchPattern = "%" + searchTerm.Trim() + "%";
            // A numeric term also matches rows whose DossierId or DocumentId equals that number,
            // on top of the text matches.
            if (int.TryParse(searchTerm, out int dossierId))
            {
                query = query.Where(d =>
                    d.DossierId == dossierId ||
                    d.DocumentId == dossierId ||
                    EF.Functions.Like(d.FileName, searchPattern) ||
                    (d.Comment != null && EF.Functions.Like(d.Comment, searchPattern)) ||
                    (d.SystemNote != null && EF.Functions.Like(d.SystemNote, searchPattern)));
            }
            else
            {
                query = query.Where(d =>
                    EF.Functions.Like(d.FileName, searchPattern) ||
                    (d.Comment != null && EF.Functions.Like(d.Comment, searchPattern)) ||
                    (d.SystemNote != null && EF.Functions.Like(d.SystemNote, searchPattern)));
            }
        }
        return query;
    }

    public async Task<List<int>> GetFaultyDocumentDossierIdsAsync(
        string? searchTerm,
        List<DocumentState>? states,
        List<DocumentState>? processStates,
        List<DocumentState>? errorStates,
        List<Guid>? virtualTenantIds)
    {
        var query = FilterFaultyDocumentsByState();
        query = ApplySearchTermFilter(query, searchTerm);
        // A null or empty list means no filter for that field. A filled list restricts rows to its
        // values, and nullable fields must also have a value.
        if (states != null && states.Count > 0) query = query.Where(d => states.Contains(d.State));
        if (processStates != null && processStates.Count > 0) query = query.Where(d => d.ProcessState.HasValue && processStates.Contains(d.ProcessState.Value));
        if (errorStates != null && errorStates.Count > 0) query = query.Where(d => d.ErrorState.HasValue && errorStates.Contains(d.ErrorState.Value));
        if (virtualTenantIds != null && virtualTenantIds.Count > 0) query = query.Where(d => d.Dossier.Tenant != null && virtualTenantIds.Contains(d.Dossier.Tenant.ExternalId));
        // Distinct makes each dossier with at least one matching faulty document appear once.
        return await query.Select(d => d.DossierId).Distinct().ToListAsync();
    }

    public async Task<(List<DocumentState>, List<DocumentState>, List<DocumentState>, List<Guid>)> GetFaultyDocumentFilterValues()
    {
        // Four separate queries run over the same base set and ignore any search or filter. Error
        // states can therefore only be values allowed by the base filter.
        var q = FilterFaultyDocumentsByState();
        var states = await q.Select(d => d.State).Distinct().ToListAsync();
        var processStates = await q.Where(d => d.ProcessState.HasValue).Select(d => d.ProcessState!.Value).Distinct().ToListAsync();
        var errorStates = await q.Where(d => d.ErrorState.HasValue).Select(d => d.ErrorState!.Value).Distinct().ToListAsync();
        // Dossiers without a tenant contribute no tenant id.
        var virtualTenantIds = await q.Where(d => d.Dossier.Tenant != null).Select(d => d.Dossier.Tenant!.ExternalId).Distinct().ToListAsync();
        return (states, processStates, errorStates, virtualTenantIds);
    }

    public async Task<List<Document>> GetFaultyDocuments(int page, int pageSize, string? searchTerm, List<DocumentState>? states, List<DocumentState>? processStates, List<DocumentState>? errorStates, List<Guid>? virtualTenantIds)
    {
        var query = FilterFaultyDocumentsByState();
        query = ApplySearchTermFilter(query, searchTerm);
        if (states != null && states.Count > 0) query = query.Where(d => states.Contains(d.State));
        if (processStates != null && processStates.Count > 0) query = query.Where(d => d.ProcessState.HasValue && processStates.Contains(d.ProcessState.Value));
        if (errorStates != null && errorStates.Count > 0) query = query.Where(d => d.ErrorState.HasValue && errorStates.Contains(d.ErrorState.Value));
        if (virtualTenantIds != null && virtualTenantIds.Count > 0) query = query.Where(d => d.Dossier.Tenant != null && virtualTenantIds.Contains(d.Dossier.Tenant.ExternalId));
        // page is zero-based, so page 2 with pageSize 20 skips 40 rows. Ordering by UploadedAt
        // keeps the pages consistent between calls.
        return await query.OrderBy(d => d.UploadedAt).Skip(page * pageSize).Take(pageSize).ToListAsync();
    }

    public async Task<int> GetFaultyDocumentsCount(string? searchTerm, List<DocumentState>? states, List<DocumentState>? processStates, List<DocumentState>? errorStates, List<Guid>? virtualTenantIds)
    {
        // Uses the same filter chain as GetFaultyDocuments, so this total matches the rows that
        // paging walks through.
        var query = FilterFaultyDocumentsByState();
        query = ApplySearchTermFilter(query, searchTerm);
        if (states != null && states.Count > 0) query = query.Where(d => states.Contains(d.State));
        if (processStates != null && processStates.Count > 0) query = query.Where(d => d.ProcessState.HasValue && processStates.Contains(d.ProcessState.Value));
        if (errorStates != null && errorStates.Count > 0) query = query.Where(d => d.ErrorState.HasValue && errorStates.Contains(d.ErrorState.Value));
        if (virtualTenantIds != null && virtualTenantIds.Count > 0) query = query.Where(d => d.Dossier.Tenant != null && virtualTenantIds.Contains(d.Dossier.Tenant.ExternalId));
        return await query.CountAsync();
    }

    public async Task<Dictionary<int, Guid?>> GetVirtualTenantIdsByDossierIdsAsync(IEnumerable<int> dossierIds)
    {
        // Dossiers without a tenant, or not found, are absent from the dictionary. The values
        // present are never null despite the Guid? type.
        return await _dossierDbContext.Dossiers
            .Where(d => dossierIds.Contains(d.Id) && d.Tenant != null)
            .Select(d => new { DossierId = d.Id, VirtualTenantId = d.Tenant!.ExternalId })
            .ToDictionaryAsync(x => x.DossierId, x => (Guid?)x.VirtualTenantId);
    }
}
