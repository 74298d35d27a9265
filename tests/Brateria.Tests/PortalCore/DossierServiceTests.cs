/*
 * Exercises DossierService against a fake downstream API handler that records each call's verb,
 * endpoint and payload and returns canned answers keyed by endpoint. Each test primes an answer,
 * calls one service method, then checks the single recorded call and what the service made of the
 * answer. The view-model creators are real, so the mapping from contract to view model is checked
 * as well. Dependencies that a test does not reach are passed as null.
 */
using System.Text.Json;
using Brateria.AskReply.Contracts.V1.SearchQuery.Enums;
using Brateria.AskReply.Contracts.V1.SearchQuery.Request;
using Brateria.DossierManager.Contracts.V1.Dossier.Command;
using Brateria.DossierManager.Contracts.V1.Dossier.Dto;
using Brateria.DossierManager.Portal.Contracts.V1.Exports.Dto;
using Brateria.DossierManager.Portal.Contracts.V1.Exports.Enums;
using Brateria.DossierManager.Portal.Core.Dossiers.Creators;
using Brateria.DossierManager.Portal.Core.Dossiers.Dto;
using Brateria.DossierManager.Portal.Core.Dossiers.Services;
using Brateria.DossierManager.Portal.Core.Dossiers.Settings;
using Brateria.DossierManager.Portal.Core.Exports.Creators;
using Brateria.DossierManager.Portal.Core.Exports.Settings;
using Brateria.DossierManager.Portal.Core.Exports.ViewModels;
using MarkAsRemovedCommand = Brateria.Dossiers.Contracts.V1.Dossier.Command.MarkAsRemovedCommand;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using Brateria.Dossiers.Contracts.V1.DossierExport.Command;
using Brateria.Dossiers.Contracts.V1.DossierExport.Enums;
using Brateria.Files.Contracts.V1.Document.Enums;
using Brateria.Files.Contracts.V1.File.Dto;
using Microsoft.Extensions.Options;
using PortalThroughputDetailsResult = Brateria.DossierManager.Portal.Core.Dossiers.Dto.GetDossierThroughputDetailsResult;

namespace Brateria.Tests.PortalCore;

/// <summary>
/// The portal's dossier service against a fake API handler: the request it builds for each call
/// and what it makes of the answer.
/// </summary>
public sealed class DossierServiceTests
{
    /// <summary>
    /// One fake per test instance; xUnit's new instance per test keeps recorded calls and answers
    /// from carrying over.
    /// </summary>
    private readonly FakeDownstreamApiHandler _api = new();

    /// <summary>
    /// metricsAvailableFrom and useTrackedFlow feed the two options objects; a single status
    /// creator instance is shared by both tracked-export creators.
    /// </summary>
    private DossierService CreateService(DateOnly? metricsAvailableFrom = null, bool useTrackedFlow = false)
    {
        var statusCreator = new TrackedDossierExportStatusViewModelCreator();
        return new DossierService(
            _api,
            dossierCreator: null!,
            new DossierThroughputViewModelCreator(),
            logsCreator: null!,
            new TrackedDossierExportStartResponseViewModelCreator(statusCreator),
            new PortalTrackedDossierExportStatusViewModelCreator(statusCreator),
            new TrackedDossierExportPartDownloadViewModelCreator(),
            new AskReplyQueryViewModelCreator(),
            downloadUrlFactory: null!,
            signedInUserCache: null!,
            Options.Create(new TrackedExportSettings { UseTrackedFlow = useTrackedFlow }),
            Options.Create(new DossierThroughputSelectionSettings { MetricsAvailableFrom = metricsAvailableFrom }));
    }

    [Fact]
    public async Task CreateDossier_posts_the_dossier_to_the_orchestration_route_and_returns_its_number()
    {
        // The answer is keyed by the same route the service is expected to post to, so a different
        // route would find no answer.
        _api.Answer("api/dossiermanager/v1/dossier", new CreateDossierResponseDto { DossierId = 41 });
        var workflowId = Guid.NewGuid();

        var id = await CreateService().CreateDossier("Wob 2026-1", "J. Jansen", new DateOnly(2026, 3, 1), workflowId);

        Assert.Equal(41, id);
        var (verb, endpoint, data) = Assert.Single(_api.Calls);
        Assert.Equal(("POST", "api/dossiermanager/v1/dossier"), (verb, endpoint));
        var dossier = Assert.IsType<CreateDossierCommand>(data).Dossier;
        // ExportWorkflowId is expected to be null, since CreateDossier is given only the workflow
        // id.
        Assert.Equal(("Wob 2026-1", "J. Jansen", new DateOnly(2026, 3, 1), workflowId, (Guid?)null),
            (dossier.DossierName, dossier.ApplicantName, dossier.Deadline, dossier.WorkflowId, dossier.ExportWorkflowId));
    }

    [Fact]
    public async Task CreateDossier_without_a_dossier_number_in_the_answer_fails()
    {
        // An answer with no DossierId set must surface as an HttpRequestException, not as a zero
        // id.
        _api.Answer("api/dossiermanager/v1/dossier", new CreateDossierResponseDto());

        await Assert.ThrowsAsync<HttpRequestException>(() =>
            CreateService().CreateDossier("Wob", "J. Jansen", new DateOnly(2026, 3, 1), Guid.NewGuid()));
    }

    [Fact]
    public async Task Throughput_page_sends_the_filters_and_metrics_date_and_counts_what_is_loaded()
    {
        // Total 5 with two rows on the page drives both the loaded count and the has-more flag.
        _api.Answer("api/dossiers/v1/dossier/ManagementInformationDetails", new PortalThroughputDetailsResult
        {
            Total = 5,
            Dossiers =
            [
                new GetDossierThroughputDetailsResponseDto { DossierNumber = 3, DossierName = "" },
                new GetDossierThroughputDetailsResponseDto { DossierNumber = 4, DossierName = "Vier" }
            ]
        });
        var statusId = Guid.NewGuid();

        // The filters, page and the configured metrics date must all end up in the query sent.
        var result = await CreateService(metricsAvailableFrom: new DateOnly(2025, 1, 1)).GetDossiersForThroughputSelectionPage(
            "wob", [statusId], [DeadlineStatus.Expired], new DateOnly(2026, 1, 1), null, includeRemovedDossiers: true,
            pageNumber: 1, pageSize: 2);

        var query = Assert.IsType<GetDossierThroughputDetailsQuery>(Assert.Single(_api.Calls).Data);
        Assert.Equal("wob", query.SearchTerm);
        Assert.Equal([statusId], query.StatusIds!);
        Assert.Equal(new DateOnly(2025, 1, 1), query.MetricsAvailableFrom);
        Assert.Equal((1, 2, true), (query.PageNumber, query.PageSize, query.IncludeRemovedDossiers));
        // Page 1 of size 2 counts from 0: pages 0 and 1 hold 4 of the 5 dossiers.
        Assert.Equal(4, result.LoadedCount);
        // HasMoreItems holds because 4 loaded is below the Total of 5.
        Assert.True(result.HasMoreItems);
        // An empty name is shown as "Dossier " plus the number, while a name that is set is kept.
        Assert.Equal(["Dossier 3", "Vier"], result.Dossiers.Select(d => d.DossierName));
    }

    [Fact]
    public async Task Throughput_page_without_rows_has_no_more_items()
    {
        // Total 9 with no rows: the empty page alone ends paging, even though the total is larger
        // than pages 0 to 4 could hold.
        _api.Answer("api/dossiers/v1/dossier/ManagementInformationDetails", new PortalThroughputDetailsResult { Total = 9 });

        var result = await CreateService().GetDossiersForThroughputSelectionPage(
            "", [], [], null, null, false, pageNumber: 4, pageSize: 2);

        Assert.False(result.HasMoreItems);
    }

    [Fact]
    public async Task Tracked_export_request_carries_corner_and_columns_under_the_dossiers_service_names()
    {
        var exportId = Guid.NewGuid();
        _api.Answer("api/dossiermanager/v1/dossier/export",
            new TrackedDossierExportStartResponseDto { ExportId = exportId, Status = TrackedDossierExportStatus.Queued });

        // LowerLeft and the portal's column field must be mapped onto the dossiers service's own
        // enums before sending.
        var started = await CreateService().RequestTrackedExportAsync(new CreateExportRequestDto
        {
            DossierId = 8,
            IncludeAnnotation = true,
            SelectedDocuments = [],
            AnnotationPosition = AnnotationPosition.LowerLeft,
            ColumnMap = new Dictionary<string, InventoryListColumnDefDto>
            {
                ["A"] = new() { PropertyName = InventoryListField.PageCountEnd, HeaderName = "Pagina's na" }
            }
        });

        Assert.Equal((exportId, TrackedDossierExportStatusViewModel.Queued), (started.ExportId, started.Status));
        var export = Assert.IsType<RequestDossierExportCommand>(Assert.Single(_api.Calls).Data).Export;
        // The portal's LowerLeft becomes BottomLeft in the dossiers contract.
        Assert.Equal(DossierExportAnnotationPosition.BottomLeft, export.AnnotationPosition);
        Assert.Equal(DossierExportInventoryListField.PageCountEnd, export.ColumnMap["A"].PropertyName);
        Assert.Equal("Pagina's na", export.ColumnMap["A"].HeaderName);
    }

    [Fact]
    public async Task Tracked_export_status_that_is_not_finished_has_no_download_links()
    {
        var exportId = Guid.NewGuid();
        // An InProgress status with no links in the answer.
        _api.Answer($"api/dossiermanager/v1/dossier/export/{exportId}", new TrackedDossierExportStatusResponseDto
        {
            ExportId = exportId,
            DossierId = 8,
            Status = TrackedDossierExportStatus.InProgress
        });

        var status = await CreateService().GetTrackedExportStatusAsync(exportId);

        Assert.Equal(TrackedDossierExportStatusViewModel.InProgress, status.Status);
        // Neither the single link nor the part links are built while the export is unfinished.
        Assert.Null(status.DownloadUrl);
        Assert.Null(status.PartDownloadUrls);
    }

    [Fact]
    public async Task Ask_reply_sends_the_subset_name_in_the_query_data_and_the_subset_actions_for_their_phases()
    {
        var userId = Guid.NewGuid();

        await CreateService().AskReply("welke besluiten", 12, "Besluiten", userId);

        var (verb, endpoint, data) = Assert.Single(_api.Calls);
        Assert.Equal(("POST", "api/askreply/v1/searchquery"), (verb, endpoint));
        var request = Assert.IsType<CreateSearchQueryRequestDto>(data);
        Assert.Equal(("welke besluiten", 12, userId), (request.Query, request.DossierId, request.UserId));
        // The subset name travels as a SubsetName property inside the JSON data string, not as a
        // field of its own.
        Assert.Equal("Besluiten", JsonDocument.Parse(request.JsonData!).RootElement.GetProperty("SubsetName").GetString());
        // One action at start creates the subset; one action per completed batch adds results to
        // it.
        Assert.Equal(ActionPayloadType.CreateSubset, Assert.Single(request.OnStartActions!).Type);
        Assert.Equal(ActionPayloadType.AddToSubset, Assert.Single(request.OnBatchCompletedActions!).Type);
    }

    [Fact]
    public async Task Marking_a_dossier_removed_patches_it_with_its_tenant()
    {
        var tenantId = Guid.NewGuid();

        await CreateService().MarkDossierAsRemoved(5, tenantId);

        var (verb, endpoint, data) = Assert.Single(_api.Calls);
        // The alias at the top picks the dossiers contract's MarkAsRemovedCommand for this type
        // check.
        Assert.Equal(("PATCH", "api/dossiers/v1/dossier/MarkRemoved"), (verb, endpoint));
        var dossier = Assert.IsType<MarkAsRemovedCommand>(data).Dossier;
        // The service sets IsRemoved to true and passes the dossier id and tenant through.
        Assert.Equal((5, tenantId, true), (dossier.DossierId, dossier.VirtualTenantId, dossier.IsRemoved));
    }
}
