/*
 * Assigns groups, given by their external ids, to a dossier within the caller's virtual tenant. It
 * then stores an AddedToDossier pending notification for each group the repository reports as
 * newly assigned. The tenant comes from the authenticated user's custom claims, not from the
 * request. Only the first element of the repository's result tuple is used.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Providers;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Contracts.V1.Group.Command;
using Brateria.Dossiers.Contracts.V1.Group.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.V1.Group.Features.AssignGroupToDossier
{
    public class AssignGroupToDossierCommandHandler(
        IDossierRepository dossierRepository,
        IGroupRepository groupRepository,
        ISender sender,
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider,
        IPendingNotificationService pendingNotificationsService)
        : IRequestHandler<AssignGroupsToDossierCommand, AssignGroupsToDossierResponseDto>
    {
        private readonly IDossierRepository _dossierRepository = dossierRepository;
        private readonly IGroupRepository _groupRepository = groupRepository;
        private readonly ISender _sender = sender;
        private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
        private readonly IPendingNotificationService _pendingNotificationsService = pendingNotificationsService;

        public async Task<AssignGroupsToDossierResponseDto> Handle(AssignGroupsToDossierCommand request, CancellationToken cancellationToken)
        {
            // The claims are read before the request is checked, so even a null request triggers a
            // claims lookup first.
            var userCustomClaims = _authenticatedCustomClaimsProvider.GetUserClaims();

            if (request == null)
            {
                throw new RequiredPropertyIsNullException(nameof(request));
            }

            if (request.Dossier == null)
            {
                throw new RequiredPropertyIsNullException(nameof(request.Dossier));
            }

            if (request.Dossier.GroupExternalIds == null)
            {
                throw new RequiredPropertyIsNullException(nameof(request.Dossier.GroupExternalIds));
            }

            // Without a virtual tenant in the claims, the command fails before any group is looked
            // up.
            if (!userCustomClaims.VirtualTenantId.HasValue)
            {
                throw new RequiredPropertyIsNullException(nameof(userCustomClaims.VirtualTenantId));
            }

            // External ids are resolved to group entities first; what happens to ids with no
            // matching group is up to the repository.
            var groups = await _groupRepository.GetGroupsByExternalGroupIdsAsync(request.Dossier.GroupExternalIds);

            (var newGroupAssigned, _) = await _dossierRepository.AssignGroupsToDossier(userCustomClaims.VirtualTenantId.Value, groups, request.Dossier.DossierId);

            // Notifications are created one at a time, each awaited in turn, so an exception
            // partway stops the remaining groups from being notified.
            foreach (var groupId in newGroupAssigned)
            {
                await CreatePendingNotifications(groupId, request.Dossier.DossierId, userCustomClaims.VirtualTenantId.Value);
            }

            // The response carries no data; success is shown by returning without an exception.
            return new AssignGroupsToDossierResponseDto();
        }

        /// <summary>
        /// Builds an AddedToDossier pending notification stamped with the current UTC time and
        /// stores it; its user list is empty (not null), as the added-to-dossier message handler
        /// requires a list and notifies the group's members.
        /// </summary>
        private async Task CreatePendingNotifications(Guid groupId, int? dossierId, Guid tenantId)
        {
            var newPendingNotification = new PendingNotification
            {
                GroupId = groupId,
                UserIds = [],
                Type = NotificationType.AddedToDossier,
                Created = DateTime.UtcNow,
                DossierId = dossierId,
                TenantId = tenantId
            };
            await _pendingNotificationsService.CreatePendingNotification(newPendingNotification);
        }
    }
}
