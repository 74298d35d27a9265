/*
 * Declares operations on a dossier's subsets: creating one under a dossier id, reading, renaming,
 * editing comment, tags and user status, adding or removing documents, and deleting.
 */
using Brateria.DossierManager.Portal.Core.Subsets.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Subsets.Services;

public interface ISubsetService
{
    /// <summary>
    /// Returns the new subset's Guid, which the other members take as their subset key.
    /// </summary>
    public Task<Guid> CreateSubset(int dossierId, string newSubsetName);
    public Task<IReadOnlyCollection<SubsetListItemViewModel>> GetSubsetsByDossierId(int dossierId);
    public Task<SubsetViewModel> GetSubsetById(Guid subsetId);
    public Task AddDocumentsToSubset(Guid subsetId, IReadOnlyCollection<Guid> documentIds);
    public Task RemoveDocumentsFromSubset(Guid subsetId, IReadOnlyCollection<Guid> documentIds);
    public Task UpdateSubsetName(Guid subsetId, string subsetName);
    public Task UpdateComment(Guid subsetId, string comment);
    public Task UpdateTags(Guid subsetId, string[] tags);
    public Task UpdateUserStatus(Guid subsetId, Guid userStatusKey);
    public Task<string[]> GetUsedTagsByDossierId(int dossierId);
    public Task DeleteSubset(Guid id);
}
