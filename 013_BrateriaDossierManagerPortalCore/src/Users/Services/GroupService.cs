/*
 * Turns the portal's group operations into downstream HTTP calls. Creation and deletion go to the
 * dossier manager group endpoint, the tenant listing and role updates go under _basePath, and the
 * dossier listing goes to the dossiers service. Each method builds a command or query object and
 * sends it through _downstreamApi. For listings, each returned DTO becomes a view model through
 * the matching ICreator. A null response is an error for create and delete but gives an empty list
 * for listings.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Contracts.V1.User.Command;
using Brateria.DossierManager.Contracts.V1.User.Dto;
using Brateria.DossierManager.Portal.Core.Handlers;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using Brateria.Dossiers.Contracts.V1.Group.Query;
using Brateria.Users.Contracts.V1.Group.Command;
using Brateria.Users.Contracts.V1.Group.Dto;
using Brateria.Users.Contracts.V1.Group.Query;

using CreateGroupCommand = Brateria.DossierManager.Contracts.V1.User.Command.CreateGroupCommand;
using CreateGroupRequestDto = Brateria.DossierManager.Contracts.V1.User.Dto.CreateGroupRequestDto;
using CreateGroupResponseDto = Brateria.DossierManager.Contracts.V1.User.Dto.CreateGroupResponseDto;
using DeleteGroupCommand = Brateria.DossierManager.Contracts.V1.User.Command.DeleteGroupCommand;
using DeleteGroupRequestDto = Brateria.DossierManager.Contracts.V1.User.Dto.DeleteGroupRequestDto;
using DeleteGroupResponseDto = Brateria.DossierManager.Contracts.V1.User.Dto.DeleteGroupResponseDto;

namespace Brateria.DossierManager.Portal.Core.Users.Services;

[ScopedLifetime]
internal sealed class GroupService : IGroupService
{
    private readonly IDownstreamApiHandler _downstreamApi;
    private readonly ICreator<GetGroupResponseDto, GroupViewModel> _groupCreator;
    /// <summary>
    /// This creator takes the Dossiers contract's GetGroupResponseDto, not the Users-contract
    /// GetGroupResponseDto that _groupCreator takes, so the two types are written out in full to
    /// keep them apart.
    /// </summary>
    private readonly ICreator<Brateria.Dossiers.Contracts.V1.Group.Dto.GetGroupResponseDto, Brateria.DossierManager.Portal.Core.Users.ViewModels.DossierGroupViewModel> _dossierGroupCreator;
    /// <summary>
    /// This prefix is shared by GetAllGroupsForTenant and UpdateGroupRoles, while CreateGroup,
    /// DeleteGroup and GetAllGroupsForDossier use literal paths.
    /// </summary>
    private readonly string _basePath = "api/users/v1/user";

    public GroupService(
        IDownstreamApiHandler downstreamApi, 
        ICreator<GetGroupResponseDto, GroupViewModel> groupCreator,
        ICreator<Brateria.Dossiers.Contracts.V1.Group.Dto.GetGroupResponseDto, Brateria.DossierManager.Portal.Core.Users.ViewModels.DossierGroupViewModel> dossierGroupCreator)
    {
        _downstreamApi = downstreamApi;
        _groupCreator = groupCreator;
        _dossierGroupCreator = dossierGroupCreator;
    }

    public async Task<Guid> CreateGroup(
        string groupName,
        string externalGroupId,
        Guid virtualTenantId, 
        Guid IdpTenantId,
        bool isTenantAdministrator,
        bool isTenantCoordinator,
        bool isTenantHandler,
        bool isReadOnly)
    {
        // All eight parameters are copied one-to-one into the request DTO inside the command, and
        // nothing is validated here, so empty names or ids are sent as given.
        var command = new CreateGroupCommand
        {
            Group = new CreateGroupRequestDto()
            {
                IdpTenantId = IdpTenantId,
                VirtualTenantId = virtualTenantId,
                ExternalId = externalGroupId,
                Name = groupName,
                IsTenantAdministrator = isTenantAdministrator,
                IsTenantCoordinator = isTenantCoordinator,
                IsTenantHandler = isTenantHandler,
                IsReadOnly = isReadOnly
            }
        };

        var response = await _downstreamApi.PostAsync<CreateGroupCommand, CreateGroupResponseDto>(command, "api/dossiermanager/v1/group");

        // A null response is turned into an HttpRequestException, so callers get a thrown error
        // instead of a default value.
        return response?.ExternalGroupId ?? throw new HttpRequestException("Response was empty.");
    }
      

    public async Task DeleteGroup(Guid groupId)
    {
        var command = new DeleteGroupCommand
        {
            Group = new DeleteGroupRequestDto
            {
                GroupId = groupId
            }
        };

        // The command is sent as the payload to the same endpoint that CreateGroup posts to, and
        // only the HTTP verb tells the two apart.
        var response = await _downstreamApi.DeleteAsync<DeleteGroupCommand, DeleteGroupResponseDto>(command, "api/dossiermanager/v1/group");

        // Only whether a response exists is checked, and its contents are ignored.
        if (response is null)
            throw new HttpRequestException("Response was empty.");
    }

    public async Task<IEnumerable<DossierGroupViewModel>> GetAllGroupsForDossier(int dossierId, Guid tenantId)
    {
        var path = "api/dossiers/v1/group/GetAllForDossier";
        var query = new GetAllGroupsForDossierQuery
        {
            DossierId = dossierId,
            VirtualTenantId = tenantId
        };
        var response = await _downstreamApi.GetAsync<GetAllGroupsForDossierQuery, IEnumerable<Brateria.Dossiers.Contracts.V1.Group.Dto.GetGroupResponseDto>>(query, path);

        var result = new List<DossierGroupViewModel>();
        // A null response counts as no groups and yields an empty list rather than an exception,
        // unlike the create and delete paths.
        if (response is null)
        {
            return result;
        }

        // DTOs are converted one at a time, each creator call awaited before the next, so the
        // result keeps the response's order. For example, three DTOs give three view models in the
        // same sequence.
        foreach (var dto in response)
        {

            result.Add(await _dossierGroupCreator.CreateAsync(dto));
        }

        return result;
    }

    public async Task<IEnumerable<GroupViewModel>> GetAllGroupsForTenant(Guid virtualTenantId, Guid IdpTenantId)
    {
        var path = $"{_basePath}/GetByVirtualTenantId";
        var query = new GetAllGroupsFromVirtualTenantQuery
        {
            VirtualTenantId = virtualTenantId,
            IdpTenantId = IdpTenantId
        };

        // This uses the same null-to-empty handling and sequential conversion as
        // GetAllGroupsForDossier, but with the Users-contract DTO and _groupCreator.
        var response = await _downstreamApi.GetAsync<GetAllGroupsFromVirtualTenantQuery, IEnumerable<GetGroupResponseDto>>(query, path);

        var result = new List<GroupViewModel>();
        if (response is null)
        {
            return result;
        }

        foreach (var dto in response)
        {
            result.Add( await _groupCreator.CreateAsync(dto));
        }

        return result;
    }

    public async Task UpdateGroupRoles(
        Guid groupId, 
        bool isTenantAdministrator, 
        bool isTenantCoordinator, 
        bool isTenantHandler, 
        bool isReadOnly)
    {
        // With the current prefix this resolves to api/users/v1/user/Update.
        var path = $"{_basePath}/Update";
        var command = new UpdateGroupCommand
        {
            Group = new UpdateGroupRequestDto
            {
                Id = groupId,
                IsTenantAdministrator = isTenantAdministrator,
                IsTenantCoordinator = isTenantCoordinator,
                IsTenantHandler = isTenantHandler,
                IsReadOnly = isReadOnly,
            }
        };

        // The response is not read, so no empty-body check is made here. All four role flags are
        // sent on every call, including unchanged ones.
        await _downstreamApi.PatchAsync(command, path);
    }
}
