/*
 * Handles a command that sets which users are assigned to a dossier in the caller's virtual
 * tenant. After validating the command and the caller's claims, it resolves the external user ids
 * to users. The dossier repository then applies the assignment and returns the ids of the users
 * added and removed. Added users get a pending "added to dossier" notification and a log entry,
 * while removed users only get a log entry. Both log helpers fetch user names through the MediatR
 * sender before writing the log.
 */
#region

using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Providers;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Users.Contracts.V1.User.Query;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Dossiers.Abstractions;

#endregion

namespace Brateria.Dossiers.V1.Dossier.Features.AssignUsersToDossier;

public class AssignUserToDossierCommandHandler : IRequestHandler<AssignUsersToDossierCommand, AssignUserToDossierResponseDto>
{
    private readonly IDossierRepository _dossierRepository;
    private readonly IUserRepository _userRepository;
    private readonly IPendingNotificationService _pendingNotificationsService;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
    private readonly ILogger<AssignUserToDossierCommandHandler> _logger;
    private readonly ISender _sender;

    public AssignUserToDossierCommandHandler(IDossierRepository dossierRepository, IUserRepository userRepository, IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider, ILogger<AssignUserToDossierCommandHandler> logger, ISender sender, IPendingNotificationService pendingNotificationsService)
    {
        _dossierRepository = dossierRepository;
        _userRepository = userRepository;
        _pendingNotificationsService = pendingNotificationsService;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
        _sender = sender;
        _logger = logger;
    }

    public async Task<AssignUserToDossierResponseDto> Handle(AssignUsersToDossierCommand request, CancellationToken cancellationToken)
    {
        // The claims are read before the request checks. A missing VirtualTenantId stops the
        // command, because both the user lookup and the assignment are scoped to it.
        var userCustomClaims = _authenticatedCustomClaimsProvider.GetUserClaims();
        if (request == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request));
        }

        if (request.Dossier == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Dossier));
        }

        if (request.Dossier.UserExternalIds == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Dossier.UserExternalIds));
        }

        if (request.Dossier.DossierId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Dossier.DossierId));
        }

        if (userCustomClaims.VirtualTenantId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(userCustomClaims.VirtualTenantId));
        }

        // Users are looked up by external id only within the caller's virtual tenant.
        var users = await _userRepository.GetUsersByExternalUserIdsAsync(userCustomClaims.VirtualTenantId.Value, request.Dossier.UserExternalIds);

        (List<Guid> AddedUserIds, List<Guid> RemovedUserIds) combinedUserIds = await _dossierRepository.AssignToDossier(userCustomClaims.VirtualTenantId.Value, users, request.Dossier.DossierId.Value);

        // Either list may be empty. When neither holds any ids, the handler does nothing beyond
        // returning the empty response.
        var addedUserIds = combinedUserIds.AddedUserIds;
        var removedUserIds = combinedUserIds.RemovedUserIds;

        if (addedUserIds.Count > 0)
        {
            // The notification is created before the log is written, so if creating it throws, the
            // add log is never written.
            await CreatePendingNotifications(addedUserIds, request.Dossier.DossierId, userCustomClaims.VirtualTenantId.Value);
            await CreateAddUsersLogs(addedUserIds, request.Dossier.DossierId, cancellationToken);
        }

        if (removedUserIds.Count > 0)
        {
            // Removed users get a log line but no notification.
            await CreateRemoveUsersLogs(removedUserIds, request.Dossier.DossierId, cancellationToken);
        }

        return new AssignUserToDossierResponseDto();
    }

    /// <summary>
    /// Resolves names for the given ids with a query sent through the sender, then logs them with
    /// the dossier id as a structured property. It changes no data.
    /// </summary>
    private async Task CreateAddUsersLogs(List<Guid> addedUserIds, int? dossierId, CancellationToken cancellationToken)
    {
        var getUsersQuery = new GetUserNamesByIdsQuery
        {
            Ids = addedUserIds
        };

        var addedUserNames = await _sender.Send(getUsersQuery, cancellationToken);
        _logger.LogInformation("[DossierId={DossierId}] Successfully added users with ids: {AddedUserNames} to dossier.", dossierId, addedUserNames);
    }

    /// <summary>
    /// Works like the add log but for removed ids, and resolves their names at log time through the
    /// same query.
    /// </summary>
    private async Task CreateRemoveUsersLogs(List<Guid> removedUserIds, int? dossierId, CancellationToken cancellationToken)
    {
        var getUsersQuery = new GetUserNamesByIdsQuery
        {
            Ids = removedUserIds
        };

        var removedUserNames = await _sender.Send(getUsersQuery, cancellationToken);
        _logger.LogInformation("[DossierId={DossierId}] Successfully removed users with ids: {RemovedUserNames} from dossier.", dossierId, removedUserNames);
    }

    /// <summary>
    /// A single pending notification covers all added users together. It is stamped with the
    /// current UTC time from the system clock, not from an injected provider, and then handed to
    /// the notification service.
    /// </summary>
    private async Task CreatePendingNotifications(List<Guid> userIds, int? dossierId, Guid tenantId)
    {
        var pendingNotification = new PendingNotification
        {
            UserIds = userIds,
            Type = NotificationType.AddedToDossier,
            Created = DateTime.UtcNow,
            DossierId = dossierId,
            TenantId = tenantId
        };

        await _pendingNotificationsService.CreatePendingNotification(pendingNotification);
    }
}
