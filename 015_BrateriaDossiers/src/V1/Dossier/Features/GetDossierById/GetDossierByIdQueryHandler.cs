/*
 * Returns a dossier only if the caller may see it, and returns null otherwise. Handle validates
 * the id and reads the caller's claims, then loads the dossier within the caller's virtual tenant.
 * Admin roles get it straight away. Other callers first have the dossier's assigned users pruned
 * by RemoveGlobalAdminUsers, which asks the users module through ISender. Access is then granted,
 * in order, to the creator, to an assigned user, or to a member of a group attached to the
 * dossier. Group lookups also go through ISender.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Providers;
using Brateria.Core.Models;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.Dossier.Query;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Users.Contracts.V1.Group.Dto;
using Brateria.Users.Contracts.V1.Group.Query;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.Contracts.V1.User.Query;

namespace Brateria.Dossiers.V1.Dossier.Features.GetDossierById;

internal sealed class GetDossierByIdQueryHandler : IRequestHandler<GetDossierByIdQuery, GetDossierResponseDto?>
{
    private readonly IUserRepository _userRepository;
    private readonly IDossierRepository _dossierRepository;
    private readonly IGroupRepository _groupRepository;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
    private readonly ICreator<Domain.Entities.Dossier, GetDossierResponseDto> _dossierCreator;
    private readonly ISender _sender;

    public GetDossierByIdQueryHandler(
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider,
        ICreator<Domain.Entities.Dossier, GetDossierResponseDto> dossierCreator,
        IUserRepository userRepository,
        IGroupRepository groupRepository,
        IDossierRepository dossierRepository,
        ISender sender)
    {
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
        _dossierCreator = dossierCreator;
        _userRepository = userRepository;
        _dossierRepository = dossierRepository;
        _sender = sender;
        _groupRepository = groupRepository;
    }

    public async Task<GetDossierResponseDto?> Handle(GetDossierByIdQuery request, CancellationToken cancellationToken)
    {
        if (request.DossierId == null)
            throw new RequiredPropertyIsNullException("DossierId");
            
        var customUserClaims = _authenticatedCustomClaimsProvider.GetUserClaims();

        // A missing tenant or user claim returns null, the same result as being denied access.
        if (customUserClaims.VirtualTenantId == null || customUserClaims.UserExternalId == null)
            return null;

        var dossier = await _dossierRepository.GetDossierByIdAsync(customUserClaims.VirtualTenantId.Value, request.DossierId.Value);
        // A missing dossier throws, while a denied caller gets null. Callers can therefore tell
        // "does not exist" apart from "not allowed".
        if (dossier == null)
            throw new RequiredPropertyIsNullException("Dossier");

        // Admins return before the pruning step, so they still see global-admin assignees.
        if (customUserClaims.IsGlobalAdmin || customUserClaims.IsIdpTenantAdmin || customUserClaims.IsTenantAdministrator)
            return await _dossierCreator.CreateAsync(dossier);

        // Pruning runs before the reviewer check. An assignee removed here can get access only as
        // the creator or through a group.
        await RemoveGlobalAdminUsers(dossier, cancellationToken);

        // Is created by
        if (dossier.CreatedByUser.ExternalId == customUserClaims.UserExternalId)
            return await _dossierCreator.CreateAsync(dossier);

        // Is Dossier Reviewer
        if (dossier.AssignedUsers.Any(x => x.ExternalId == customUserClaims.UserExternalId))
            return await _dossierCreator.CreateAsync(dossier);

        // my group is reviewer
        foreach (var group in customUserClaims.Groups)
        {
            // Each group claim value is sent as the group's external id. This costs one ISender
            // round trip per group until a match is found.
            var query = new GetGroupByNameAndVirtualTenantIdQuery
            {
                ExternalId = group,
                VirtualTenantId = customUserClaims.VirtualTenantId.Value
            };
            var getUsersByIdQueryResponse = await _sender.Send(query, cancellationToken);

            var groupFromUsers = getUsersByIdQueryResponse;
            if (groupFromUsers != null)
            {
                // SingleOrDefault throws if the dossier holds two groups with the same ExternalId.
                var hasGroup = dossier.Groups.SingleOrDefault(g => g.ExternalId == groupFromUsers.GroupId);
                if (hasGroup != null) return await _dossierCreator.CreateAsync(dossier);
            }
        }

        // Not found
        return null;
    }

    /// <summary>
    /// Removes assigned users flagged as global admins. It matches each assignee's ExternalId
    /// against the users module's UserLoginAccountId. For example, assignees [5, 9] where user 9
    /// comes back with UserLoginAccountId 9 and IsGlobalAdmin true give the set {9}, so entry 9 is
    /// removed.
    /// </summary>
    private async Task RemoveGlobalAdminUsers(Domain.Entities.Dossier dossier, CancellationToken cancellationToken)
    {
        var assignedUserIds = dossier.AssignedUsers.Select(x => x.ExternalId).ToList();
        
        var getUsersQuery = new GetUsersByIdsQuery { Ids = assignedUserIds };
        var userResponse = await _sender.Send(getUsersQuery, cancellationToken);

        // A null response or a null user list leaves the assigned users untouched.
        if (userResponse?.Users is not null)
        {
            var globalAdminUserLoginAccountIds = userResponse.Users
                .Where(u => u.UserLoginAccountId.HasValue && u.IsGlobalAdmin == true)
                .Select(u => u.UserLoginAccountId!.Value)
                .ToHashSet();

            // ToList takes a snapshot first, so removing from AssignedUsers does not disturb the
            // enumeration.
            foreach (var assignedUser in dossier.AssignedUsers
                         .Where(assignedUser => globalAdminUserLoginAccountIds.Contains(assignedUser.ExternalId))
                         .ToList())
            {
                dossier.AssignedUsers.Remove(assignedUser);

            }
        }
    }
}
