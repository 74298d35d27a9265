/*
 * Most public methods build a query or command object, send it through IDownstreamApiHandler to a
 * route built from the path constants, and, where a view model is wanted, map the response with an
 * injected creator. A missing response body is handled per method. GetDossierById, GetDossierLogs,
 * CreateDossier and the prepare and tracked export calls throw HttpRequestException. The list
 * reads, the owner lookup and the inventory configuration return empty or null instead. For a
 * completed tracked export, the status call also reads the signed-in user so that the URL factory
 * can build tenant-bound download links.
 */
using System.Text.Json;
using Brateria.AskReply.Contracts.V1.SearchQuery.Dto;
using Brateria.AskReply.Contracts.V1.SearchQuery.Enums;
using Brateria.AskReply.Contracts.V1.SearchQuery.Request;
using Brateria.AskReply.Contracts.V1.SearchQuery.Response;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Contracts.V1.Dossier.Command;
using Brateria.DossierManager.Contracts.V1.Dossier.Dto;
using Brateria.DossierManager.Portal.Contracts.V1.Exports.Dto;
using Brateria.DossierManager.Portal.Core.Authentication;
using Brateria.DossierManager.Portal.Core.Dossiers.Dto;
using Brateria.DossierManager.Portal.Core.Dossiers.Settings;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.DossierManager.Portal.Core.Exports.Creators;
using Brateria.DossierManager.Portal.Core.Exports.Services;
using Brateria.DossierManager.Portal.Core.Exports.Settings;
using Brateria.DossierManager.Portal.Core.Exports.ViewModels;
using Brateria.DossierManager.Portal.Core.Handlers;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using Brateria.Dossiers.Contracts.V1.Dossier.Query;
using Brateria.Dossiers.Contracts.V1.DossierExport.Command;
using Brateria.Dossiers.Contracts.V1.DossierExport.Dto;
using Brateria.Dossiers.Contracts.V1.DossierExport.Enums;
using Brateria.Dossiers.Contracts.V1.FunctionalLogging.Dto;
using Brateria.Dossiers.Contracts.V1.FunctionalLogging.Query;
using Brateria.Dossiers.Contracts.V1.Group.Command;
using Brateria.Dossiers.Contracts.V1.Group.Dto;
using Brateria.Dossiers.Contracts.V1.Inventory.Command;
using Brateria.Dossiers.Contracts.V1.Inventory.Query;
using Brateria.Files.Contracts.V1.Document.Enums;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.Contracts.V1.File.Query;
using Microsoft.Extensions.Options;
using CreateDossierCommand = Brateria.DossierManager.Contracts.V1.Dossier.Command.CreateDossierCommand;
using CreateDossierRequestDto = Brateria.DossierManager.Contracts.V1.Dossier.Dto.CreateDossierRequestDto;
using CreateDossierResponseDto = Brateria.DossierManager.Contracts.V1.Dossier.Dto.CreateDossierResponseDto;
using DossiersCommand = Brateria.Dossiers.Contracts.V1.Dossier.Command;
using DossiersDto = Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using InventoryColumnDefDto = Brateria.Dossiers.Contracts.V1.Inventory.Dto.InventoryListColumnDefDto;
using PortalThroughputDetailsQuery = Brateria.DossierManager.Portal.Core.Dossiers.Dto.GetDossierThroughputDetailsQuery;
using PortalThroughputDetailsResult = Brateria.DossierManager.Portal.Core.Dossiers.Dto.GetDossierThroughputDetailsResult;
using PortalThroughputDetailsResponseDto = Brateria.DossierManager.Portal.Core.Dossiers.Dto.GetDossierThroughputDetailsResponseDto;

namespace Brateria.DossierManager.Portal.Core.Dossiers.Services;

/// <summary>
/// A scoped service that wraps the dossier endpoints of the backend API (dossier data, exports,
/// functional log, inventory settings and ask-reply queries) and maps responses to view models.
/// It holds no state apart from the injected handler, creators and settings.
/// </summary>
[ScopedLifetime]
internal sealed class DossierService : IDossierService
{
    /// <summary>
    /// These are base routes, and methods append an action segment, for example DossiersPath +
    /// "/GetAll" or DossierManagerPath + "/export/prepare".
    /// </summary>
    private const string DossiersPath = "api/dossiers/v1/dossier";
    private const string DossierManagerPath = "api/dossiermanager/v1/dossier";
    /// <summary>
    /// The whole-file, part ("/part") and cleanup ("/cleanup") download calls all share this
    /// prefix.
    /// </summary>
    private const string ExportDownloadPath = "api/files/v1/file/export/download";
    private const string SearchQueryPath = "api/askreply/v1/searchquery";

    /// <summary>
    /// Every API call goes through this handler, so the token-acquisition setup registered for it
    /// decides how requests are authenticated.
    /// </summary>
    private readonly IDownstreamApiHandler _downstreamApi;
    /// <summary>
    /// Shared by the paged list and the single-dossier read, so both give the same view model
    /// shape.
    /// </summary>
    private readonly ICreator<DossiersDto.GetDossierResponseDto, DossierViewModel> _dossierCreator;
    private readonly ICreator<PortalThroughputDetailsResponseDto, DossierThroughputViewModel> _throughputCreator;
    private readonly ICreator<GetLogsResponseDto, LogsViewModel> _logsCreator;
    private readonly ICreator<TrackedDossierExportStartResponseDto, TrackedDossierExportStartResponseViewModel> _trackedExportStartCreator;
    /// <summary>
    /// Takes the status response together with the download links built in
    /// GetTrackedExportStatusAsync, so the view model receives both in one source object.
    /// </summary>
    private readonly ICreator<PortalTrackedDossierExportStatusViewModelCreatorSource, PortalTrackedDossierExportStatusViewModel> _trackedExportStatusCreator;
    private readonly ICreator<TrackedDossierExportPartDownloadDto, TrackedDossierExportPartDownloadViewModel> _partDownloadCreator;
    private readonly ICreator<GetSearchQueryResponseDto, AskReplyQueryViewModel> _askReplyQueryCreator;
    private readonly ITrackedExportDownloadUrlFactory _downloadUrlFactory;
    /// <summary>
    /// Read only when a tracked export has completed, to bind its download links to the user's
    /// tenant.
    /// </summary>
    private readonly ISignedInUserCache _signedInUserCache;
    private readonly TrackedExportSettings _trackedExportSettings;
    /// <summary>
    /// Used only to fill MetricsAvailableFrom on the throughput query.
    /// </summary>
    private readonly DossierThroughputSelectionSettings _throughputSelectionSettings;

    public DossierService(
        IDownstreamApiHandler downstreamApi,
        ICreator<DossiersDto.GetDossierResponseDto, DossierViewModel> dossierCreator,
        ICreator<PortalThroughputDetailsResponseDto, DossierThroughputViewModel> throughputCreator,
        ICreator<GetLogsResponseDto, LogsViewModel> logsCreator,
        ICreator<TrackedDossierExportStartResponseDto, TrackedDossierExportStartResponseViewModel> trackedExportStartCreator,
        ICreator<PortalTrackedDossierExportStatusViewModelCreatorSource, PortalTrackedDossierExportStatusViewModel> trackedExportStatusCreator,
        ICreator<TrackedDossierExportPartDownloadDto, TrackedDossierExportPartDownloadViewModel> partDownloadCreator,
        ICreator<GetSearchQueryResponseDto, AskReplyQueryViewModel> askReplyQueryCreator,
        ITrackedExportDownloadUrlFactory downloadUrlFactory,
        ISignedInUserCache signedInUserCache,
        IOptions<TrackedExportSettings> trackedExportOptions,
        IOptions<DossierThroughputSelectionSettings> throughputSelectionOptions)
    {
        _downstreamApi = downstreamApi;
        _dossierCreator = dossierCreator;
        _throughputCreator = throughputCreator;
        _logsCreator = logsCreator;
        _trackedExportStartCreator = trackedExportStartCreator;
        _trackedExportStatusCreator = trackedExportStatusCreator;
        _partDownloadCreator = partDownloadCreator;
        _askReplyQueryCreator = askReplyQueryCreator;
        _downloadUrlFactory = downloadUrlFactory;
        _signedInUserCache = signedInUserCache;
        // Both settings objects are taken from IOptions once, here, and kept for the service's
        // lifetime.
        _trackedExportSettings = trackedExportOptions.Value;
        _throughputSelectionSettings = throughputSelectionOptions.Value;
    }

    /// <summary>
    /// Returns TrackedExportSettings.UseTrackedFlow as it was loaded at construction.
    /// </summary>
    public bool UseTrackedExportFlow => _trackedExportSettings.UseTrackedFlow;

    /// <summary>
    /// exportWorkflowId is optional, and a null is sent as null inside the create request.
    /// </summary>
    public async Task<int> CreateDossier(string dossierName, string applicantName, DateOnly deadline, Guid workflowId, Guid? exportWorkflowId = null)
    {
        // The orchestration endpoint resolves the workflows and creates the dossier in the
        // dossiers service.
        var command = new CreateDossierCommand
        {
            Dossier = new CreateDossierRequestDto
            {
                DossierName = dossierName,
                ApplicantName = applicantName,
                Deadline = deadline,
                WorkflowId = workflowId,
                ExportWorkflowId = exportWorkflowId
            }
        };

        var response = await _downstreamApi.PostAsync<CreateDossierCommand, CreateDossierResponseDto>(command, DossierManagerPath);

        // A missing body or id is a failed create, so no dossier number is made up.
        if (response?.DossierId is null)
        {
            throw new HttpRequestException("Response was empty.");
        }

        return response.DossierId.Value;
    }

    /// <summary>
    /// selectedDeadlines, pageNumber and pageSize are passed on as given, null included. The tuple
    /// carries the API's total item count and page count alongside the mapped page.
    /// </summary>
    public async Task<(List<DossierViewModel> Dossiers, int itemsCount, int pageCount)> GetDossiers(string searchTerm, List<Guid> statusIds, List<DeadlineStatus> selectedDeadlines = null, int? pageNumber = null, int? pageSize = null)
    {
        var query = new GetAllDossiersQuery
        {
            SearchTerm = searchTerm,
            StatusIds = statusIds,
            SelectedDeadlines = selectedDeadlines,
            PageNumber = pageNumber,
            PageSize = pageSize
        };

        var response = await _downstreamApi.GetAsync<GetAllDossiersQuery, DossiersDto.GetDossiersResult>(query, $"{DossiersPath}/GetAll");

        // A null body is an empty page rather than an error.
        if (response is null)
        {
            return ([], 0, 0);
        }

        var dossiers = new List<DossierViewModel>();
        // Dossiers are mapped one at a time, awaiting each creator call, so the list keeps the
        // API's order.
        foreach (var dossier in response.Dossiers)
        {
            dossiers.Add(await _dossierCreator.CreateAsync(dossier));
        }

        return (dossiers, response.Total, response.PageAmount);
    }

    public async Task<DossierThroughputSelectionResult> GetDossiersForThroughputSelectionPage(string searchTerm, List<Guid> statusIds, List<DeadlineStatus> deadlines, DateOnly? createdFrom, DateOnly? createdTo, bool includeRemovedDossiers, int pageNumber, int pageSize)
    {
        // MetricsAvailableFrom always comes from configuration, never from the caller, so every
        // request carries the configured value.
        var query = new PortalThroughputDetailsQuery
        {
            SearchTerm = searchTerm,
            StatusIds = statusIds,
            SelectedDeadlines = deadlines,
            StartDate = createdFrom,
            EndDate = createdTo,
            MetricsAvailableFrom = _throughputSelectionSettings.MetricsAvailableFrom,
            IncludeRemovedDossiers = includeRemovedDossiers,
            PageNumber = pageNumber,
            PageSize = pageSize
        };

        var response = await _downstreamApi.GetAsync<PortalThroughputDetailsQuery, PortalThroughputDetailsResult>(query, $"{DossiersPath}/ManagementInformationDetails");

        var dossiers = new List<DossierThroughputViewModel>();
        // A null response gives an empty page with a total of zero, rather than an exception.
        if (response is not null)
        {
            foreach (var dossier in response.Dossiers)
            {
                dossiers.Add(await _throughputCreator.CreateAsync(dossier));
            }
        }

        // Pages are numbered from 0, so everything before this page plus this page has been
        // loaded; more remain while that is below the total.
        var totalAvailable = response?.Total ?? 0;
        // Example: pageNumber 2 and pageSize 25 with 25 rows returned give 75 loaded. With a total
        // of 80 more remain; with a total of 75 none do.
        var loadedCount = pageNumber * pageSize + dossiers.Count;

        // HasMoreItems also requires a non-empty page, so a page that comes back empty stops
        // further loading even if the total claims more exist.
        return new DossierThroughputSelectionResult
        {
            Dossiers = dossiers,
            TotalAvailable = totalAvailable,
            PageNumber = pageNumber,
            PageSize = pageSize,
            LoadedCount = loadedCount,
            HasMoreItems = dossiers.Count > 0 && loadedCount < totalAvailable
        };
    }

    public async Task<DossierViewModel> GetDossierById(int dossierId)
    {
        var query = new GetDossierByIdQuery { DossierId = dossierId };

        // Sends the dossier id as a GET query to the GetById route.
        var response = await _downstreamApi.GetAsync<GetDossierByIdQuery, DossiersDto.GetDossierResponseDto>(query, $"{DossiersPath}/GetById");

        // Unlike the list reads, a missing body here is an error, because there is no empty
        // dossier to return.
        if (response is null)
        {
            throw new HttpRequestException("Response was empty.");
        }

        return await _dossierCreator.CreateAsync(response);
    }

    public async Task<Guid?> GetDossierOwner(int createdById)
    {
        var query = new DossiersCommand.GetDossierOwnerCommand { CreatedByUserId = createdById };

        var response = await _downstreamApi.GetAsync<DossiersCommand.GetDossierOwnerCommand, DossiersDto.GetDossierOwnerResponseDto>(query, $"{DossiersPath}/Owner");

        // Returns null when the API sends no body or no owner id.
        return response?.ExternalUserId;
    }

    /// <summary>
    /// Each update method PATCHes one field or assignment to its own route and reads no response.
    /// Errors are not caught here, so whatever the handler raises reaches the caller.
    /// </summary>
    public async Task UpdateDossierName(int dossierId, string dossierName)
    {
        var command = new DossiersCommand.UpdateDossierNameCommand
        {
            Dossier = new DossiersDto.UpdateDossierNameRequestDto
            {
                DossierId = dossierId,
                DossierName = dossierName
            }
        };

        await _downstreamApi.PatchAsync(command, $"{DossiersPath}/Name");
    }

    public async Task UpdateApplicantName(int dossierId, string applicantName)
    {
        var command = new DossiersCommand.UpdateApplicantNameCommand
        {
            Dossier = new DossiersDto.UpdateApplicantNameRequestDto
            {
                DossierId = dossierId,
                ApplicantName = applicantName
            }
        };

        await _downstreamApi.PatchAsync(command, $"{DossiersPath}/ApplicantName");
    }

    public async Task UpdateDeadline(int dossierId, DateOnly deadline)
    {
        var command = new DossiersCommand.UpdateDeadlineCommand
        {
            Dossier = new DossiersDto.UpdateDeadlineRequestDto
            {
                DossierId = dossierId,
                Deadline = deadline
            }
        };

        await _downstreamApi.PatchAsync(command, $"{DossiersPath}/Deadline");
    }

    /// <summary>
    /// comment defaults to null and userStatusEndDate may be null; both are sent unchanged.
    /// </summary>
    public async Task UpdateUserStatus(int dossierId, Guid userStatusKey, DateOnly? userStatusEndDate, string comment = null)
    {
        var command = new DossiersCommand.UpdateUserStatusCommand
        {
            Dossier = new DossiersDto.UpdateUserStatusRequestDto
            {
                DossierId = dossierId,
                UserStatusKey = userStatusKey,
                UserStatusEndDate = userStatusEndDate,
                Comment = comment
            }
        };

        await _downstreamApi.PatchAsync(command, $"{DossiersPath}/UserStatus");
    }

    public async Task AssignToUsers(int dossierId, IEnumerable<Guid> users)
    {
        var command = new DossiersCommand.AssignUsersToDossierCommand
        {
            Dossier = new DossiersDto.AssignUsersToDossierRequestDto
            {
                DossierId = dossierId,
                UserExternalIds = users
            }
        };

        await _downstreamApi.PatchAsync(command, $"{DossiersPath}/AssignTo");
    }

    public async Task AssignToGroups(int dossierId, IEnumerable<Guid> groups)
    {
        var command = new AssignGroupsToDossierCommand
        {
            Dossier = new AssignGroupsToDossierRequestDto
            {
                DossierId = dossierId,
                GroupExternalIds = groups
            }
        };

        // Groups are assigned through the group route rather than through DossiersPath.
        await _downstreamApi.PatchAsync(command, "api/dossiers/v1/group/AddToDossier");
    }

    public async Task MarkDossierAsRemoved(int dossierId, Guid tenantId)
    {
        // IsRemoved is always true, so this method can only mark a dossier as removed and never
        // restore one.
        var command = new DossiersCommand.MarkAsRemovedCommand
        {
            Dossier = new DossiersDto.MarkAsRemovedRequestDto
            {
                DossierId = dossierId,
                VirtualTenantId = tenantId,
                IsRemoved = true
            }
        };

        await _downstreamApi.PatchAsync(command, $"{DossiersPath}/MarkRemoved");
    }

    /// <summary>
    /// This is the untracked export step. The request is built by CreateExportRequest and posted to
    /// export/prepare. An empty response throws, and the returned dto is passed back unmapped.
    /// </summary>
    public async Task<PrepareExportResponseDto> PrepareExport(bool includeInventoryList, bool includeOriginalFiles, bool includeIntermediateFiles, bool includeAnonymizedFiles, bool includeAnnotation, bool includePageNumbers, int dossierId, IEnumerable<Guid> documentIds, string orderByFieldName = null, bool? sortAscending = null, AnnotationPosition annotationPosition = AnnotationPosition.Right, Dictionary<string, InventoryListColumnDefDto> columnMap = null)
    {
        var command = new PrepareExportCommand
        {
            Export = CreateExportRequest(includeInventoryList, includeOriginalFiles, includeIntermediateFiles,
                includeAnonymizedFiles, includeAnnotation, includePageNumbers, dossierId, documentIds,
                orderByFieldName, sortAscending, annotationPosition, columnMap)
        };

        var response = await _downstreamApi.PostAsync<PrepareExportCommand, PrepareExportResponseDto>(command, $"{DossierManagerPath}/export/prepare");

        if (response is null)
        {
            throw new HttpRequestException("Response was empty.");
        }

        return response;
    }

    public async Task ExportExternal(bool includeInventoryList, bool includeOriginalFiles, bool includeIntermediateFiles, bool includeAnonymizedFiles, bool includeAnnotation, bool includePageNumbers, int dossierId, IEnumerable<Guid> documentIds, string orderByFieldName = null, bool? sortAscending = null, Dictionary<string, InventoryListColumnDefDto> columnMap = null)
    {
        // No annotation position is chosen here, so the request keeps its default corner.
        var export = CreateExportRequest(includeInventoryList, includeOriginalFiles, includeIntermediateFiles,
            includeAnonymizedFiles, includeAnnotation, includePageNumbers, dossierId, documentIds,
            orderByFieldName, sortAscending, default, columnMap);

        // Posts the export to the external route; no response body is read.
        await _downstreamApi.PostAsync(new ExportToWorkflowCommand { Export = export }, $"{DossierManagerPath}/export/external");
    }

    /// <summary>
    /// The stream is not disposed here, so the caller owns it and must dispose of it.
    /// </summary>
    public async Task<Stream> GetExportStreamAsync(int dossierId, string fileName)
    {
        var query = new GetExportDownloadQuery
        {
            DossierId = dossierId,
            FileName = fileName
        };

        return await _downstreamApi.GetExportStreamAsync(query, ExportDownloadPath);
    }

    public async Task<Stream> GetExportPartStreamAsync(int dossierId, string fileName, string partId)
    {
        var query = new GetExportDownloadPartQuery
        {
            DossierId = dossierId,
            FileName = fileName,
            PartId = partId
        };

        // Sends the same download query plus the part id, to the part route.
        return await _downstreamApi.GetExportStreamAsync(query, $"{ExportDownloadPath}/part");
    }

    public async Task CleanupExportAsync(int dossierId, string fileName)
    {
        var command = new CleanupExportCommand
        {
            CleanupCommand = new CleanupExportRequestDto
            {
                DossierId = dossierId,
                FileName = fileName
            }
        };

        // Posts the dossier id and file name to the cleanup route under the download path.
        await _downstreamApi.PostAsync(command, $"{ExportDownloadPath}/cleanup");
    }

    /// <summary>
    /// Used by the tracked flow; copies the request onto the dossiers service's export dto. A null
    /// SelectedDocuments becomes an empty list, and the annotation corner and column map are
    /// translated by the helpers below. An unknown corner or field name throws before anything is
    /// sent.
    /// </summary>
    public async Task<TrackedDossierExportStartResponseViewModel> RequestTrackedExportAsync(CreateExportRequestDto request)
    {
        var command = new RequestDossierExportCommand
        {
            Export = new DossierExportRequestDto
            {
                DossierId = request.DossierId,
                IncludeInventoryList = request.IncludeInventoryList,
                IncludeOriginalFiles = request.IncludeOriginalFiles,
                IncludeIntermediateFiles = request.IncludeIntermediateFiles,
                IncludeAnonymizedFiles = request.IncludeAnonymizedFiles,
                IncludeAnnotation = request.IncludeAnnotation,
                IncludePageNumbers = request.IncludePageNumbers,
                SelectedDocuments = request.SelectedDocuments ?? [],
                OrderByFieldName = request.OrderByFieldName,
                SortAscending = request.SortAscending,
                AnnotationPosition = ToExportAnnotationPosition(request.AnnotationPosition),
                ColumnMap = ToExportColumnMap(request.ColumnMap),
                FromWorkflow = request.FromWorkflow,
                BlockZipParts = request.BlockZipParts,
                IncludeFilename = request.IncludeFilename
            }
        };

        // The response carries the new export id and its first status, and is mapped through the
        // start creator.
        var response = await _downstreamApi.PostAsync<RequestDossierExportCommand, TrackedDossierExportStartResponseDto>(command, $"{DossierManagerPath}/export");

        if (response is null)
        {
            throw new HttpRequestException("Response was empty.");
        }

        return await _trackedExportStartCreator.CreateAsync(response);
    }

    public async Task<PortalTrackedDossierExportStatusViewModel> GetTrackedExportStatusAsync(Guid exportId)
    {
        // There is no query object here, because the export id is part of the route.
        var response = await _downstreamApi.GetAsync<TrackedDossierExportStatusResponseDto>($"{DossierManagerPath}/export/{exportId}");

        if (response is null)
        {
            throw new HttpRequestException("Response was empty.");
        }

        // Both stay null unless the export has completed, and at most one of them is set.
        string? downloadUrl = null;
        IReadOnlyCollection<TrackedDossierExportPartDownloadViewModel>? partDownloadUrls = null;

        // Download links exist only for a finished export. They go through the portal with a
        // token bound to the signed-in user's tenant, one per part for a split archive.
        if (response.Status == Portal.Contracts.V1.Exports.Enums.TrackedDossierExportStatus.Completed)
        {
            // A completed export without a signed-in user or without a tenant id throws
            // RequiredPropertyIsNullException. A missing user id is allowed and passed on as null.
            var signedInUser = _signedInUserCache.GetSignedInUser()
                ?? throw new RequiredPropertyIsNullException("SignedInUser");
            var virtualTenantId = signedInUser.ExternalTenantId
                ?? throw new RequiredPropertyIsNullException(nameof(signedInUser.ExternalTenantId));
            var userId = signedInUser.ExternalUserId?.ToString();

            // Example: IsZipParts with PartCount 3 passes 3 to the factory for per-part links.
            // IsZipParts with PartCount null or 0 falls back to one link for the whole export.
            if (response.IsZipParts && response.PartCount is > 0)
            {
                var parts = _downloadUrlFactory.CreatePartDownloadUrls(exportId, virtualTenantId, response.PartCount.Value, userId);
                var partViewModels = new List<TrackedDossierExportPartDownloadViewModel>();
                // Parts are mapped in the factory's order and awaited one by one.
                foreach (var part in parts)
                {
                    partViewModels.Add(await _partDownloadCreator.CreateAsync(part));
                }

                partDownloadUrls = partViewModels;
            }
            else
            {
                // Used for a single archive, or a split flag without a usable part count.
                downloadUrl = _downloadUrlFactory.CreateDownloadUrl(exportId, virtualTenantId, userId);
            }
        }

        // The creator receives the raw status together with whichever links were built, both null
        // for an unfinished or failed export.
        return await _trackedExportStatusCreator.CreateAsync(new PortalTrackedDossierExportStatusViewModelCreatorSource
        {
            StatusResponseDto = response,
            DownloadUrl = downloadUrl,
            PartDownloadUrls = partDownloadUrls
        });
    }

    public async Task<LogsViewModel> GetDossierLogs(int dossierId)
    {
        var query = new GetFunctionalLoggingQuery { DossierId = dossierId };

        var response = await _downstreamApi.GetAsync<GetFunctionalLoggingQuery, GetLogsResponseDto>(query, "api/dossiers/v1/logging/getLogs");

        // Logs are required, so an empty body throws rather than showing an empty log.
        if (response is null)
        {
            throw new HttpRequestException("Response was empty.");
        }

        return await _logsCreator.CreateAsync(response);
    }

    public async Task<Dictionary<string, InventoryColumnDefDto>> GetInventoryConfigAsync(int dossierId)
    {
        var query = new GetInventoryConfigQuery { DossierId = dossierId };

        var response = await _downstreamApi.GetAsync<GetInventoryConfigQuery, GetInventoryConfigResponseDto>(query, $"{DossiersPath}/config");

        // A dossier without a saved configuration gives an empty map, so callers fall back to the
        // defaults.
        return response?.ColumnMap ?? [];
    }

    /// <summary>
    /// The column map is sent as given, with no check or translation.
    /// </summary>
    public async Task SaveInventoryConfigAsync(Dictionary<string, InventoryColumnDefDto> columnMap, int dossierId)
    {
        var command = new SaveInventoryConfigCommand
        {
            DossierId = dossierId,
            ColumnMap = columnMap
        };

        await _downstreamApi.PatchAsync(command, $"{DossiersPath}/saveConfig");
    }

    public async Task UpdateDossierDeduplicate(bool deduplicate, Guid tenantId, int dossierId)
    {
        var command = new DossiersCommand.UpdateDossierDeduplicateCommand
        {
            Dossier = new DossiersDto.UpdateDossierDeduplicateRequestDto
            {
                Deduplicate = deduplicate,
                VirtualTenantId = tenantId,
                DossierId = dossierId
            }
        };

        await _downstreamApi.PatchAsync(command, $"{DossiersPath}/Deduplicate");
    }

    /// <summary>
    /// Example: subsetName "Q1" gives JsonData {"SubsetName":"Q1"}. A blank name gives null
    /// JsonData, while both subset actions are still attached.
    /// </summary>
    public async Task AskReply(string query, int dossierId, string subsetName, Guid UserId)
    {
        // The subset name travels in the query's JSON data, where the query's actions read it: the
        // subset is created when the run starts and each batch of hits is added to it.
        var request = new CreateSearchQueryRequestDto
        {
            Query = query,
            DossierId = dossierId,
            UserId = UserId,
            JsonData = string.IsNullOrWhiteSpace(subsetName)
                ? null
                : JsonSerializer.Serialize(new Dictionary<string, string> { ["SubsetName"] = subsetName }),
            OnStartActions = [new ActionPayloadDto { Type = ActionPayloadType.CreateSubset }],
            OnBatchCompletedActions = [new ActionPayloadDto { Type = ActionPayloadType.AddToSubset }]
        };

        // Any response body is ignored.
        await _downstreamApi.PostAsync(request, SearchQueryPath);
    }

    public async Task<List<AskReplyQueryViewModel>> GetAskReplyQueries(int dossierId)
    {
        var request = new GetSearchQueriesForDossierRequestDto { DossierId = dossierId };

        // A null response yields an empty list. Otherwise each query is mapped in the API's order.
        var response = await _downstreamApi.GetAsync<GetSearchQueriesForDossierRequestDto, IEnumerable<GetSearchQueryResponseDto>>(request, SearchQueryPath);

        var result = new List<AskReplyQueryViewModel>();
        if (response is not null)
        {
            foreach (var searchQuery in response)
            {
                result.Add(await _askReplyQueryCreator.CreateAsync(searchQuery));
            }
        }

        return result;
    }

    /// <summary>
    /// Shared by PrepareExport and ExportExternal, so both send the same request shape.
    /// </summary>
    private static CreateExportRequestDto CreateExportRequest(bool includeInventoryList, bool includeOriginalFiles,
        bool includeIntermediateFiles, bool includeAnonymizedFiles, bool includeAnnotation, bool includePageNumbers,
        int dossierId, IEnumerable<Guid> documentIds, string? orderByFieldName, bool? sortAscending,
        AnnotationPosition annotationPosition, Dictionary<string, InventoryListColumnDefDto>? columnMap)
    {
        // OrderByFieldName uses the null-forgiving operator, so a null field name is still sent as
        // null.
        return new CreateExportRequestDto
        {
            IncludeInventoryList = includeInventoryList,
            IncludeOriginalFiles = includeOriginalFiles,
            IncludeIntermediateFiles = includeIntermediateFiles,
            IncludeAnonymizedFiles = includeAnonymizedFiles,
            IncludeAnnotation = includeAnnotation,
            IncludePageNumbers = includePageNumbers,
            DossierId = dossierId,
            SelectedDocuments = documentIds,
            OrderByFieldName = orderByFieldName!,
            // No sort direction given keeps the request's ascending default.
            SortAscending = sortAscending ?? true,
            AnnotationPosition = annotationPosition,
            ColumnMap = columnMap
        };
    }

    /// <summary>
    /// The same four corners under the dossiers service's names.
    /// </summary>
    private static DossierExportAnnotationPosition ToExportAnnotationPosition(AnnotationPosition position)
    {
        // Any value other than the four corners throws NotSupportedException, naming the value,
        // before the request goes out.
        return position switch
        {
            AnnotationPosition.TopLeft => DossierExportAnnotationPosition.TopLeft,
            AnnotationPosition.TopRight => DossierExportAnnotationPosition.TopRight,
            AnnotationPosition.BottomLeft => DossierExportAnnotationPosition.BottomLeft,
            AnnotationPosition.BottomRight => DossierExportAnnotationPosition.BottomRight,
            _ => throw new NotSupportedException($"{nameof(AnnotationPosition)} {position} is unknown")
        };
    }

    /// <summary>
    /// Column letters keep their column; each field is matched to the dossiers service's field of
    /// the same name.
    /// </summary>
    private static Dictionary<string, DossierExportColumnDefinitionDto> ToExportColumnMap(Dictionary<string, InventoryListColumnDefDto>? columnMap)
    {
        // No map gives an empty dictionary, never null.
        if (columnMap is null)
        {
            return [];
        }

        // Each field is matched by its enum name. A name with no match in
        // DossierExportInventoryListField makes Enum.Parse throw, and the whole request fails.
        // Example: key "A" holding field F with header "Name" stays key "A", with the target's F
        // and header "Name".
        return columnMap.ToDictionary(
            column => column.Key,
            column => new DossierExportColumnDefinitionDto
            {
                PropertyName = Enum.Parse<DossierExportInventoryListField>(column.Value.PropertyName.ToString()),
                HeaderName = column.Value.HeaderName
            });
    }
}
