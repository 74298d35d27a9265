/*
 * Changes the user status of one dossier for the signed-in tenant and saves it. Handle checks the
 * required request fields, loads the dossier, and looks up the old and new status keys in the list
 * returned by GetDossierUserStatusesQuery, so their display values can be logged and passed on. A
 * real key change is first recorded through the throughput service, with the signed-in user and a
 * UTC time. The key and end date are then written and saved. When an end date is supplied, a
 * StateExpired pending notification is also queued for the dossier.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Providers;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Dossiers.Providers;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Dto;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Query;

namespace Brateria.Dossiers.V1.Dossier.Features.UpdateUserStatus;

internal sealed class UpdateUserStatusCommandHandler(
    IDossierRepository dossierRepository,
    IPendingNotificationService pendingNotificationService,
    IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider,
    ILogger<UpdateUserStatusCommandHandler> logger,
    ISender sender,
    ISignedInUserProvider signedInUserProvider,
    IDossierThroughputService dossierThroughputService)
    : IRequestHandler<UpdateUserStatusCommand>
{
    private readonly IDossierRepository _dossierRepository = dossierRepository;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
    private readonly ILogger<UpdateUserStatusCommandHandler> _logger = logger;
    private readonly IPendingNotificationService _pendingNotificationsService = pendingNotificationService;
    private readonly ISender _sender = sender;
    private readonly ISignedInUserProvider _signedInUserProvider = signedInUserProvider;
    private readonly IDossierThroughputService _dossierThroughputService = dossierThroughputService;

    public async Task Handle(UpdateUserStatusCommand request, CancellationToken cancellationToken)
    {
        if (request.Dossier is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Dossier));
        }

        if (!request.Dossier.DossierId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Dossier.DossierId));
        }
        
        if (!request.Dossier.UserStatusKey.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Dossier.UserStatusKey));
        }
        
        var userInfo = _authenticatedCustomClaimsProvider.GetUserClaims();

        // A caller without a virtual tenant claim gets no error: the command ends here and nothing
        // is read or saved.
        if (userInfo.VirtualTenantId == null) return;

        var dossier = await _dossierRepository.GetDossierForStatusUpdateAsync(userInfo.VirtualTenantId.Value, request.Dossier.DossierId.Value);
        
        var query = new GetDossierUserStatusesQuery();
        // The old key is taken before the assignment below overwrites it, so the comparison and
        // the log still see the previous status.
        var oldDossierStateKey = dossier.UserStatusKey;
        var statuses = (await _sender.Send(query, cancellationToken)).ToList();
        // First throws if either key is missing from the status list, so an unknown new key fails
        // before anything is saved.
        var oldStatus = statuses.First(m => m.Key == oldDossierStateKey);
        var newStatus = statuses.First(m => m.Key == request.Dossier.UserStatusKey);

        // Only an actual change is recorded as throughput. Sending the current key again skips
        // this step but still saves the end date below. Null display values are passed as empty
        // strings.
        if (oldDossierStateKey != request.Dossier.UserStatusKey.Value)
        {
            var user = await _signedInUserProvider.GetAsync();
            await _dossierThroughputService.ApplyStatusChangeAsync(
                dossier,
                request.Dossier.UserStatusKey.Value,
                oldStatus.Value ?? string.Empty,
                newStatus.Value ?? string.Empty,
                user.Id,
                DateTime.UtcNow,
                request.Dossier.Comment);
        }
        dossier.UserStatusKey = request.Dossier.UserStatusKey.Value;
        dossier.UserStatusEndDate = request.Dossier.UserStatusEndDate;
        await _dossierRepository.UpdateDossier();
        
        if (!request.Dossier.UserStatusEndDate.HasValue)
        {
            _logger.LogInformation("[DossierId={DossierId}] Dossier status updated from {OldDossierState} to {NewDossierState}.",
                request.Dossier.DossierId, oldStatus.Value, newStatus.Value);
        }
        else
        {
            _logger.LogInformation("[DossierId={DossierId}] Dossier status updated from {OldDossierState} to {NewDossierState} with enddate {Date}.",
                request.Dossier.DossierId, oldStatus.Value, newStatus.Value, request.Dossier.UserStatusEndDate);
            // A supplied end date queues a new notification even if the status key did not change.
            // With no end date, nothing is queued.
            await SendDossierStateExpiredNotification(dossier.Id, dossier.Tenant.ExternalId);
        }

    }
    
    /// <summary>
    /// Queues a StateExpired pending notification stamped with UTC now. It is keyed by the
    /// dossier's numeric id and its tenant's ExternalId, has an empty user list, and goes through
    /// the pending-notification service.
    /// </summary>
    public async Task SendDossierStateExpiredNotification(int dossierId, Guid tenantId)
    {
        var notification = new PendingNotification()
        {
            Type = NotificationType.StateExpired,
            Created = DateTime.UtcNow,
            DossierId = dossierId,
            TenantId = tenantId,
            UserIds = []
        };
        
        await _pendingNotificationsService.CreatePendingNotification(notification);
    }
    
}
