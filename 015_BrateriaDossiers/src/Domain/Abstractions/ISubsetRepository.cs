/*
 * Declares storage for Subset entities in a dossier. It covers creating a subset, adding and
 * removing its documents, updating its comment, name, tags and user status, reading tags and
 * subsets, and deleting.
 */
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Domain.Abstractions;

public interface ISubsetRepository
{
    Task<Guid> CreateSubsetAsync(Subset subset);

    /// <summary>
    /// Add and remove both take the subset id plus a read-only collection of document ids.
    /// </summary>
    Task AddDocumentsToSubsetAsync(Guid subsetId, IReadOnlyCollection<Guid> documentIds);

    Task RemoveDocumentsFromSubsetAsync(Guid subsetId, IReadOnlyCollection<Guid> documentIds);

    Task UpdateSubsetCommentAsync(Guid subsetId, string comment);
    Task UpdateSubsetNameAsync(Guid subsetId, string subsetName);
    Task UpdateSubsetTagsAsync(Guid subsetId, string[] tags);
    Task UpdateUserStatusAsync(Guid subsetId, Guid userStatusKey);

    Task<string[]> GetUsedSubsetTagsByDossierIdAsync(int dossierId);

    Task<IReadOnlyCollection<Subset>> GetSubsetsByDossierIdAsync(int dossierId);

    Task<Subset> GetSubsetByIdAsync(Guid subsetId);

    Task DeleteSubset(Guid subsetId);

    Task DeleteSubsetsByDossierId(int dossierId);
}
