/*
 * Reads documents and their dossier links for monitoring views, using EF Core queries against the
 * dossier database context. GetDocuments narrows documents that are in error or still being worked
 * on with optional filters and returns one page of them. GetTopSimilarities turns stored document
 * pairs into (other document, score) tuples for one root document.
 * GetVirtualTenantIdsForDossierIdsAsync maps dossier ids to the external id of their tenant.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.Persistence.Repositories;

internal sealed partial class DocumentRepository : IDocumentRepository
{
    public async Task<IReadOnlyCollection<Document>> GetDocuments(
        List<DocumentState>? states,
        List<DocumentState>? processStates,
        List<DocumentState>? errorStates,
        List<Guid>? virtualTenantIds,
        List<Guid>? idpTenantIds,
        string? searchTerm,
        int page,
        int pageSize)
    {
        // Every result must belong to a dossier that is not removed, must not be deleted, and must
        // have ErrorState Error or Failure or ProcessState Processing or Validating; the optional
        // filters below can only narrow this set.
        var query = _dossierDbContext.Documents
            .Include(d => d.Dossier)
            .ThenInclude(ds => ds.Tenant)
            .Where(d => d.Dossier.IsRemoved != true
                && d.IsDeleted != true
                && (d.ErrorState == DocumentState.Error || d.ErrorState == DocumentState.Failure ||
                    d.ProcessState == DocumentState.Processing || d.ProcessState == DocumentState.Validating));

        if (!string.IsNullOrWhiteSpace(searchTerm))
        {
            // The term is wrapped in % so LIKE matches it anywhere in the file name or comment.
            var searchPattern = $"%{searchTerm.Trim()}%";

            // A numeric term such as "42" also matches document id 42 or dossier id 42 exactly.
            if (int.TryParse(searchTerm, out var searchInt))
            {
                query = query.Where(d => d.DocumentId == searchInt || d.DossierId == searchInt || 
                    EF.Functions.Like(d.FileName, searchPattern) ||
                    (d.Comment != null && EF.Functions.Like(d.Comment, searchPattern)));
            }
            else
            {
                query = query.Where(d => EF.Functions.Like(d.FileName, searchPattern) ||
                    (d.Comment != null && EF.Functions.Like(d.Comment, searchPattern)));
            }
        }

        // A null or empty list adds no filter, so it does not exclude every row.
        if (states is { Count: > 0 })
        {
            query = query.Where(d => states.Contains(d.State));
        }

        if (processStates is { Count: > 0 })
        {
            query = query.Where(d => d.ProcessState.HasValue && processStates.Contains(d.ProcessState.Value));
        }

        if (errorStates is { Count: > 0 })
        {
            query = query.Where(d => d.ErrorState.HasValue && errorStates.Contains(d.ErrorState.Value));
        }

        if (virtualTenantIds is { Count: > 0 })
        {
            // Filter by virtual tenant (via dossier's tenant)
            query = query.Where(d => d.Dossier != null && d.Dossier.Tenant != null && virtualTenantIds.Contains(d.Dossier.Tenant.ExternalId));
        }

        // Page is zero-based: page 2 with pageSize 20 skips 40 rows and takes up to 20, oldest
        // upload first.
        var documents = await query
            .OrderBy(d => d.UploadedAt)
            .Skip(page * pageSize)
            .Take(pageSize)
            .ToListAsync();

        return documents;
    }

    public async Task<List<(Guid, double)>> GetTopSimilarities(Guid rootDocId, int dossierId)
    {
        // A pair may hold the root document on either side; if DocA is the root, DocB becomes
        // OtherDocId, and the reverse.
        var similarities = await _dossierDbContext.DocumentSimilarity
            .Where(ds => (ds.DocA == rootDocId
                         || ds.DocB == rootDocId) && ds.DossierId == dossierId)
            .Select(ds => new
            {
                OtherDocId = ds.DocA == rootDocId ? ds.DocB : ds.DocA,
                SimilarityScore = ds.SimilarityScore
            })
            .ToListAsync();

        return similarities.Select(s => (s.OtherDocId, s.SimilarityScore)).ToList();
    }

    public async Task<Dictionary<int, Guid?>> GetVirtualTenantIdsForDossierIdsAsync(IEnumerable<int> dossierIds)
    {
        var ids = dossierIds.Distinct().ToList();
        // An empty input returns early without querying the database.
        if (ids.Count == 0)
            return new Dictionary<int, Guid?>();

        var rows = await _dossierDbContext.Dossiers
            .AsNoTracking()
            .Where(d => ids.Contains(d.Id)
                        && d.IsRemoved != true
                        && d.Tenant != null)
            .Select(d => new { d.Id, d.Tenant!.ExternalId })
            .ToListAsync();

        // Dossiers that are removed or have no tenant are left out of the dictionary instead of
        // mapping to null.
        return rows.ToDictionary(x => x.Id, x => (Guid?)x.ExternalId);
    }
}
