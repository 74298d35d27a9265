/*
 * Portal-side contract for dossiers. It covers creation, paged search, the throughput selection
 * page, and reading and updating name, applicant, deadline and user status. It also covers
 * assignment to users and groups, removal, logs, inventory column configuration, deduplication and
 * question queries. Exports come in two forms. One is addressed by dossier id and file name, with
 * separate calls to prepare it, stream it whole or by part, and clean it up. The other is tracked:
 * it is requested with a DTO and its status is read by export Guid. UseTrackedExportFlow is
 * exposed as a flag alongside both forms.
 */
using Brateria.DossierManager.Contracts.V1.Dossier.Dto;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.Files.Contracts.V1.Document.Enums;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.DossierManager.Portal.Core.Exports.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Dossiers.Services;

public interface IDossierService
{
    bool UseTrackedExportFlow { get; }

    Task<int> CreateDossier(string dossierName, string applicantName, DateOnly deadline, Guid workflowId, Guid? exportWorkflowId = null);
    /// <summary>
    /// Returns the dossiers together with the total item count and page count, and the page number
    /// and size are nullable.
    /// </summary>
    Task<(List<DossierViewModel> Dossiers, int itemsCount, int pageCount)> GetDossiers(string searchTerm, List<Guid> statusIds, List<DeadlineStatus> selectedDeadlines = null, int? pageNumber = null, int? pageSize = null);
    Task<DossierThroughputSelectionResult> GetDossiersForThroughputSelectionPage(string searchTerm, List<Guid> statusIds, List<DeadlineStatus> deadlines, DateOnly? createdFrom, DateOnly? createdTo, bool includeRemovedDossiers, int pageNumber, int pageSize);
    Task<DossierViewModel> GetDossierById(int dossierId);
    /// <summary>
    /// Takes an int creator id and returns a nullable Guid, so callers must handle null.
    /// </summary>
    Task<Guid?> GetDossierOwner(int createdById);
    Task UpdateDossierName(int dossierId, string dossierName);
    Task UpdateApplicantName(int dossierId, string applicantName);
    Task UpdateDeadline(int dossierId, DateOnly deadline);
    Task UpdateUserStatus(int dossierId, Guid userStatusKey, DateOnly? userStatusEndDate, string comment = null);
    Task AssignToUsers(int dossierId, IEnumerable<Guid> users);
    Task AssignToGroups(int dossierId, IEnumerable<Guid> groups);
    Task MarkDossierAsRemoved(int dossierId, Guid tenantId);
    /// <summary>
    /// annotationPosition defaults to Right, and ExportExternal below takes the same options except
    /// annotationPosition and returns nothing.
    /// </summary>
    Task<PrepareExportResponseDto> PrepareExport(bool includeInventoryList, bool includeOriginalFiles, bool includeIntermediateFiles, bool includeAnonymizedFiles, bool includeAnnotation, bool includePageNumbers, int dossierId, IEnumerable<Guid> documentIds, string orderByFieldName = null, bool? sortAscending = null, AnnotationPosition annotationPosition = AnnotationPosition.Right, Dictionary<string, InventoryListColumnDefDto> columnMap = null);
    Task ExportExternal(bool includeInventoryList, bool includeOriginalFiles, bool includeIntermediateFiles, bool includeAnonymizedFiles, bool includeAnnotation, bool includePageNumbers, int dossierId, IEnumerable<Guid> documentIds, string orderByFieldName = null, bool? sortAscending = null, Dictionary<string, InventoryListColumnDefDto> columnMap = null);
    Task<Stream> GetExportStreamAsync(int dossierId, string fileName);
    Task<Stream> GetExportPartStreamAsync(int dossierId, string fileName, string partId);
    Task CleanupExportAsync(int dossierId, string fileName);
    Task<TrackedDossierExportStartResponseViewModel> RequestTrackedExportAsync(CreateExportRequestDto request);
    Task<PortalTrackedDossierExportStatusViewModel> GetTrackedExportStatusAsync(Guid exportId);
    Task<LogsViewModel> GetDossierLogs(int dossierId);
    /// <summary>
    /// This column map is written with the fully qualified Dossiers inventory DTO type, both when
    /// reading it and in SaveInventoryConfigAsync.
    /// </summary>
    Task<Dictionary<string, Brateria.Dossiers.Contracts.V1.Inventory.Dto.InventoryListColumnDefDto>> GetInventoryConfigAsync(int dossierId);
    Task SaveInventoryConfigAsync(Dictionary<string, Brateria.Dossiers.Contracts.V1.Inventory.Dto.InventoryListColumnDefDto> columnMap, int dossierId);
    Task UpdateDossierDeduplicate(bool deduplicate, Guid tenantId, int dossierId);
    Task AskReply(string query, int dossierId, string subsetName, Guid UserId);
    Task<List<AskReplyQueryViewModel>> GetAskReplyQueries(int dossierId);
}
