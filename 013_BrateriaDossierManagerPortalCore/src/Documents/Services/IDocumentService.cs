/*
 * Portal-side contract for work on documents within a dossier. It covers uploading, paged and
 * filtered listing, and reading and editing metadata. It also covers removal, restore and
 * deletion, reordering, recovery of faulty documents, duplicate and similarity lookup, and
 * dossier-wide comparison. The rest covers activity history, the cross-dossier monitor view and
 * downloads. Most members are keyed by a document Guid and an int dossier id. Listing methods
 * return view models together with a PageModel. The monitor pairs a paged document query with a
 * method that supplies the filter options that query accepts.
 */
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.DossierManager.Contracts.V1.Document.Dto;
using Brateria.DossierManager.Contracts.V1.Document.Query;
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;
using Brateria.DossierManager.Portal.Core.Files.Download;
using Brateria.DossierManager.Portal.Core.Files.Upload;
using Brateria.DossierManager.Portal.Core.Subsets.ViewModels;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.DossierManager.Portal.Core.Monitor.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Documents.Services;

public interface IDocumentService
{
    /// <summary>
    /// The file carries its own progress value, progress handler and state, so the upload can be
    /// observed while this call runs.
    /// </summary>
    Task CreateDocument(int dossierId, IObservableUploadFile file, Guid? subsetId);
    /// <summary>
    /// Every filter is optional and defaults to null or false, pageNumber defaults to 0 and
    /// PageSize to 10, and the PageModel comes back alongside the page of items.
    /// </summary>
    Task<(IReadOnlyCollection<DocumentListItemViewModel>, PageModel)> GetDocumentsByDossierId(int dossierId, Guid? subsetId = null, string sortField = null, bool? sortAscending = null, string searchTerm = null, List<DocumentState> states = null, List<Guid> selectedSubsets = null, List<string> selectedTags = null, List<SubsetListItemViewModel> availableSubsets = null, int PageSize = 10, int pageNumber = 0, bool OnlyWithPageComments = false);
    Task<DocumentViewModel> GetDocumentById(Guid documentId);
    Task<string[]> GetUsedTagsByDossierId(int dossierId);
    Task<DownloadableFile> DownloadFile(Guid documentId, FileType fileType);
    Task AnonymizeDocument(Guid documentId, int dossierId);
    Task UpdateComment(Guid documentId, string comment);
    Task UpdateTags(Guid documentId, string[] tags);
    Task UpdateFileName(Guid documentId, string fileName);
    Task<IReadOnlyCollection<DocumentListItemViewModel>> GetDuplicates(Guid documentId, int dossierId);
    /// <summary>
    /// refusalGround and comment are passed with the ids, and detachChildren has no default here,
    /// unlike DeleteDocuments, where it defaults to false.
    /// </summary>
    Task MarkDocumentsAsRemoved(IEnumerable<Guid> documentIds, int dossierId, string refusalGround, string comment, bool detachChildren);
    Task RestoreDocuments(IEnumerable<Guid> documentIds, int dossierId);
    Task DeleteDocuments(List<Guid> documentIds, int dossierId, bool detachChildren = false);
    Task<DownloadableFile> DownloadUserManual();
    Task<string> GetWhatsNewMarkdownContent();
    Task UpdateDocumentOrder(List<DocumentMoveDetail> documentsToMove, int dossierId);
    /// <summary>
    /// Takes a list of ids and returns nothing, while RecoverAndProcessFaultyDocument below takes
    /// the same inputs and returns the validation response type used by IAnonymizeService.
    /// </summary>
    Task RecoverFaultyDocument(List<Guid> documentId, int dossierId);
    Task<ValidateDocumentsResponseDto> RecoverAndProcessFaultyDocument(List<Guid> documentIds, int dossierId);
    Task ToggleLocked(Guid documentId, int dossierid, bool toLocked);
    Task<IReadOnlyCollection<DocumentListItemViewModel>> GetSimilarDocumentsById(Guid documentId, int dossierId);
    Task<CompareDocumentsByDossierIdResponseDto> CompareDocuments(int dossierId);
    /// <summary>
    /// The result is nullable, so callers must handle null.
    /// </summary>
    Task<CompareDocumentsJobState?> GetCompareJobState(int dossierId);
    /// <summary>
    /// Takes the same filter set as GetDocumentsByDossierId plus an allDocuments flag, but has no
    /// paging arguments and returns no PageModel.
    /// </summary>
    Task<List<DocumentListItemViewModel>> GetDocumentHierarchyByDocumentIds(
        List<Guid> documentIds,
        int dossierId,
        bool allDocuments,
        string searchTerm,
        Guid? subsetId,
        List<DocumentState> states,
        List<Guid> subsets,
        List<string> tags, 
        string OrderByFieldName, 
        bool? OrderAscending, 
        bool onlyWithPageComments = false
    );
    /// <summary>
    /// The timestamp bounds and the sort order are passed as strings and default to null.
    /// </summary>
    Task<List<ActivityViewModel>> GetDocumentActivities(int dossierId, Guid documentId, string fromTimestamp = null, string untilTimestamp = null, string sortOrder = null);
    /// <summary>
    /// Paging is required here, each filter list defaults to null, and the state filters are split
    /// into states, process states and error states, matching the first three lists from
    /// GetMonitorFiltersAsync.
    /// </summary>
    Task<(List<MonitorDocumentViewModel> Documents, PageModel PageModel)> GetMonitorDocumentsAsync(
        int pageSize, 
        int pageNumber, 
        string searchTerm = null, 
        List<DocumentState> states = null, 
        List<DocumentState> processStates = null, 
        List<DocumentState> errorStates = null, 
        List<Guid> virtualTenantIds = null, 
        List<Guid> idpTenantIds = null);
    Task<(List<DocumentState> States, List<DocumentState> ProcessStates, List<DocumentState> ErrorStates, List<VirtualTenantFilterViewModel> VirtualTenants, List<IdPTenantFilterViewModel> IdPTenants)> GetMonitorFiltersAsync();
    Task RedirectToValidationFailed(int dossierId, Guid groupId);

    Task<DocumentOriginalHierarchyResponseDto> GetDocumentOriginalHierarchyById(Guid documentId);
}
