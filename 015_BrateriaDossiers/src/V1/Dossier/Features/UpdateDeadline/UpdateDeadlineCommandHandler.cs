/*
 * Applies a new deadline to a dossier in the caller's tenant, then queues a pending notification
 * and logs the change. Handle checks the request for the dossier, its id and the new deadline, and
 * reads the tenant from the authenticated user's custom claims. It loads the dossier to capture
 * the current deadline, writes the new one through the repository, and only then calls
 * SendDossierDeadLineExpiredNotification. A caller without a tenant gets a silent return, with
 * nothing written, notified or logged.
 */
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Core.Providers;
using Brateria.Dossiers.Domain.Abstractions;
using MediatR;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.V1.Dossier.Features.UpdateDeadline;

/// <summary>
/// Handles the <see cref="UpdateDeadlineCommand" />
/// </summary>
internal sealed class UpdateDeadlineCommandHandler : IRequestHandler<UpdateDeadlineCommand>
{
    private readonly IDossierRepository _dossierRepository;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
    private readonly ILogger<UpdateDeadlineCommandHandler> _logger;
    /// <summary>
    /// Used only by SendDossierDeadLineExpiredNotification to store the pending notification.
    /// </summary>
    private readonly IPendingNotificationService  _pendingNotificationsService;

    public UpdateDeadlineCommandHandler(IDossierRepository dossierRepository, IPendingNotificationService pendingNotificationService,
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider,
        ILogger<UpdateDeadlineCommandHandler> logger)
    {
        _dossierRepository = dossierRepository;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
        _logger = logger;
        _pendingNotificationsService = pendingNotificationService;
    }

    public async Task Handle(UpdateDeadlineCommand request, CancellationToken cancellationToken)
    {
        // Each missing field throws RequiredPropertyIsNullException naming that field. The DTO
        // validator skips a null Dossier and a null DossierId, so these guards are what reject
        // them.
        if (request.Dossier == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Dossier));
        }

        if (!request.Dossier.DossierId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Dossier.DossierId));
        }

        if (!request.Dossier.Deadline.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Dossier.Deadline));
        }

        var userCustomClaims = _authenticatedCustomClaimsProvider.GetUserClaims();

        // With no tenant there is no change and no exception, so the request completes as if it
        // succeeded.
        if (!userCustomClaims.VirtualTenantId.HasValue)
        {
            return;
        }

        // Read before the update so oldDeadline holds the value being replaced, for the log entry
        // below.
        var dossier =
            await _dossierRepository.GetDossierByIdAsync(userCustomClaims.VirtualTenantId.Value,
                request.Dossier.DossierId.Value);

        var oldDeadline = dossier.Deadline;

        await _dossierRepository.UpdateDeadlineAsync(
            userCustomClaims.VirtualTenantId.Value,
            request.Dossier.DossierId.Value,
            request.Dossier.Deadline.Value);

        // Runs only after UpdateDeadlineAsync returns, so a failed update leaves no pending
        // notification. A notification is created on every successful update, whatever the new
        // date is.
        await SendDossierDeadLineExpiredNotification(request.Dossier.DossierId.Value, userCustomClaims.VirtualTenantId.Value);

        _logger.LogInformation(
            "[DossierId={DossierId}] Deadline updated from {OldDossierDate} to {NewDossierDate}.",
            request.Dossier.DossierId,
            oldDeadline,
            request.Dossier.Deadline.Value);
    }

    public async Task SendDossierDeadLineExpiredNotification(int dossierId, Guid tenantId)
    {
        // Stamped with the current UTC time and an empty UserIds list; the type is always
        // DeadlineExpired.
        var notificationData = new PendingNotification
        {
            Type = NotificationType.DeadlineExpired,
            Created = DateTime.UtcNow,
            DossierId = dossierId,
            TenantId = tenantId,
            UserIds = new List<Guid>()
        };

        await _pendingNotificationsService.CreatePendingNotification(notificationData);
    }
}
