/*
 * Permanently removes a dossier and everything stored under its id, in a fixed order of steps.
 * Delete first records a removed-status history entry, using the status value looked up through
 * MediatR. It then saves a final metric row and copies the dossier and its documents into stats.
 * Subsets and documents go to their own deletion services, and the dossier's own dependent rows
 * and the dossier itself are removed last. Any failure aborts the remaining steps and propagates;
 * a failed publish of the DossierDeletedNotification does not undo or fail a completed deletion.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Abstractions;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Query;
using Brateria.Dossiers.Contracts.V1.Dossier.Notifications;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Dto;

namespace Brateria.Dossiers.V1.Dossier.Services;

[ScopedLifetime]
public sealed class DossierDeletionService : IDossierDeletionService
{
    private readonly IDossierRepository _dossierRepository;
    private readonly IGroupRepository _groupRepository;
    private readonly IPendingNotificationRepository _pendingNotificationRepository;
    private readonly IExportFileNameSettingRepository _exportFileNameSettingRepository;
    private readonly IDossierExportRepository _exportRepository;
    private readonly IDossierMetricRepository _dossierMetricRepository;
    private readonly IDossierLoggingRepository _dossierLoggingRepository;
    private readonly IDossierThroughputService _dossierThroughputService;
    private readonly IDocumentStatsService _documentStatsService;
    private readonly IDossierStatsService _dossierStatsService;
    private readonly ISubsetDeletionService _subsetDeletionService;
    private readonly IDocumentDeletionService _documentDeletionService;
    private readonly IMediator _mediator;
    private readonly ILogger<DossierDeletionService> _logger;

    public DossierDeletionService(ISubsetDeletionService subsetDeletionService,
        IDossierRepository dossierRepository,
        IGroupRepository groupRepository,
        IPendingNotificationRepository pendingNotificationRepository,
        IExportFileNameSettingRepository exportFileNameSettingRepository,
        IDossierLoggingRepository dossierLoggingRepository,
        IDossierMetricRepository dossierMetricRepository,
        IDocumentDeletionService documentDeletionService,
        IDossierThroughputService dossierThroughputService,
        IMediator mediator,
        ILogger<DossierDeletionService> logger,
        IDocumentStatsService documentStatsService,
        IDossierStatsService dossierStatsService,
        IDossierExportRepository exportRepository)
    {
        _subsetDeletionService = subsetDeletionService;
        _dossierRepository = dossierRepository;
        _groupRepository = groupRepository;
        _pendingNotificationRepository = pendingNotificationRepository;
        _exportFileNameSettingRepository = exportFileNameSettingRepository;
        _dossierLoggingRepository = dossierLoggingRepository;
        _dossierMetricRepository = dossierMetricRepository;
        _documentDeletionService = documentDeletionService;
        _dossierThroughputService = dossierThroughputService;
        _mediator = mediator;
        _logger = logger;
        _documentStatsService = documentStatsService;
        _dossierStatsService = dossierStatsService;
        _exportRepository = exportRepository;
    }

    /// <summary>
    /// Deletes a dossier for good. The history, metric and stats steps run first because they read
    /// the dossier and its documents, which the later steps remove. The first failure stops the
    /// rest, is logged and is rethrown to the caller.
    /// </summary>
    public async Task Delete(int dossierId)
    {
        // The timestamp is taken before any step, so the elapsed time logged at the end covers
        // every deletion step and the publish attempt.
        var startTime = System.Diagnostics.Stopwatch.GetTimestamp();
        var notification = new DossierDeletedNotification
        {
            DossierId = dossierId
        };

        try
        {
            await AddRemovedStatusHistory(dossierId);
            await PersistFinalMetricSnapshot(dossierId);
            await MoveDossierToStats(dossierId);
            // Subsets are deleted before documents, and both before the dossier row and its direct
            // dependants in DeleteDossierAndDependants.
            await _subsetDeletionService.PermanentlyDeleteSubsetsByDossierId(dossierId);
            _logger.LogInformation("[DossierId={DossierId}] Successfully deleted all subsets from dossier.", dossierId);
            await _documentDeletionService.PermanentlyDeleteDocumentsByDossierId(dossierId);
            _logger.LogInformation("[DossierId={DossierId}] Successfully deleted all documents and dependants from dossier.", dossierId);

            await DeleteDossierAndDependants(dossierId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting dossier {DossierId}: {Message}", dossierId, ex.Message);
            // The bare throw rethrows the original exception with its stack trace, so the caller
            // sees the failing step's error and the code after this block does not run.
            throw;
        }

        // The notification is published only when deletion succeeded above, and a publish failure is
        // only logged.
        try
        {
            await _mediator.Publish(notification);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error publishing DossierDeletedNotification for dossier {DossierId}: {Message}", dossierId, ex.Message);
        }

        // This message is written after a successful deletion, even when publishing the
        // notification failed.
        _logger.LogInformation("[DossierId={DossierId}] Successfully deleted dossier in {ElapsedTimeMs}.", dossierId, System.Diagnostics.Stopwatch.GetElapsedTime(startTime));
    }

    /// <summary>
    /// Deletes the rows tied to the dossier id (logs, exports, export file name settings, groups
    /// and pending notifications) before the dossier row itself, so the dossier is the last thing
    /// removed.
    /// </summary>
    private async Task DeleteDossierAndDependants(int dossierId)
    {
        await _dossierLoggingRepository.DeleteLogs(dossierId);
        await _exportRepository.DeleteExportByDossierId(dossierId);
        await _exportFileNameSettingRepository.DeleteExportFileNameSettingsByDossierId(dossierId);
        await _groupRepository.DeleteGroupsByDossierId(dossierId);
        await _pendingNotificationRepository.DeletePendingNotificationsByDossierId(dossierId);
        await _dossierRepository.DeleteDossierAsync(dossierId);
        _logger.LogInformation("[DossierId={DossierId}] Successfully deleted dossier and it's dependants from dossier.", dossierId);
    }

    private async Task MoveDossierToStats(int dossierId)
    {
        await _dossierStatsService.Move(dossierId);
        await _documentStatsService.MoveDossierDocuments(dossierId);
        _logger.LogInformation("[DossierId={DossierId}] Successfully moved dossier and document to stats.", dossierId);
    }

    private async Task PersistFinalMetricSnapshot(int dossierId)
    {
        // The date is the UTC calendar day, so a run at 23:50 UTC and one at 00:10 UTC are stored
        // under consecutive days.
        await _dossierMetricRepository.UpsertCurrentMetricByDossierId(dossierId, DateOnly.FromDateTime(DateTime.UtcNow));
        _logger.LogInformation("[DossierId={DossierId}] Successfully persisted final dossier metric snapshot.", dossierId);
    }

    private async Task AddRemovedStatusHistory(int dossierId)
    {
        // The entity loaded here is the same one passed to the throughput service, and
        // UpdateDossier runs only after that call.
        var dossier = await _dossierRepository.GetByDossierId(dossierId);
        // The removing user is preferred and the creator is the fallback, e.g. RemovedByUserId
        // null and CreatedByUserId 7 gives 7.
        var userId = dossier.RemovedByUserId ?? dossier.CreatedByUserId;
        // The status value is read before ApplyRemovedStatusAsync runs, so it captures the status
        // the dossier had before removal.
        var previousValue = await GetCurrentStatusValueSnapshot(dossier);

        await _dossierThroughputService.ApplyRemovedStatusAsync(dossier, previousValue, userId, DateTime.UtcNow);
        await _dossierRepository.UpdateDossier();
    }

    private async Task<string> GetCurrentStatusValueSnapshot(Domain.Entities.Dossier dossier)
    {
        // Fetches the system user statuses for the tenant's ExternalId and picks the one whose Key
        // equals the dossier's UserStatusKey; First throws InvalidOperationException when none
        // matches, which aborts the deletion through Delete's catch.
        var currentStatus = (await _mediator.Send(new GetDossierUserStatusesQuery
        {
            VirtualTenantId = dossier.Tenant.ExternalId,
            FromSystem = true
        }))
        .First(status => status.Key == dossier.UserStatusKey);

        // A matching status with a null, empty or whitespace value is rejected too, so a blank
        // value never reaches ApplyRemovedStatusAsync.
        if (string.IsNullOrWhiteSpace(currentStatus.Value))
        {
            throw new InvalidOperationException($"Dossier user status '{dossier.UserStatusKey}' has no value.");
        }

        return currentStatus.Value;
    }
}
