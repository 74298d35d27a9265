/*
 * Wraps the users service's IdP tenant endpoints under _basePath, covering creating a tenant,
 * listing all tenants and fetching one by id. Creation posts a command and returns nothing. The
 * two read methods send a GET through _downstreamApi and turn each returned DTO into an
 * IdPTenantViewModel through _idPTenantViewModelCreator.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Handlers;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using Brateria.Users.Contracts.V1.IdPTenant.Command;
using Brateria.Users.Contracts.V1.IdPTenant.Dto;
using Brateria.Users.Contracts.V1.IdPTenant.Query;
using Brateria.Users.Contracts.V1.User.Dto;

namespace Brateria.DossierManager.Portal.Core.Users.Services;

[ScopedLifetime]
internal sealed class IdPTenantService : IIdPTenantService
{
    private readonly IDownstreamApiHandler _downstreamApi;
    private readonly ICreator<GetIdPTenantResponseDto, IdPTenantViewModel> _idPTenantViewModelCreator;
    private readonly ICreator<UserResponseDto, UserViewModel> _userCreator;
    private readonly ICreator<IdPUserResponseDto, IdPUserViewModel> _idpUserCreator;
    private readonly string _basePath = "api/users/v1/idPTenant";

    public IdPTenantService(
        IDownstreamApiHandler downstreamApi, 
        ICreator<GetIdPTenantResponseDto, IdPTenantViewModel> idPTenantViewModelCreator,
        ICreator<UserResponseDto, UserViewModel> userCreator,
        ICreator<IdPUserResponseDto, IdPUserViewModel> idpUserCreator)
    {
        _downstreamApi = downstreamApi;
        _idPTenantViewModelCreator = idPTenantViewModelCreator;
        _userCreator = userCreator;
        _idpUserCreator = idpUserCreator;
    }

    public async Task CreateIdPTenant(Guid tenantAccountId, string tenantName)
    {
        // The path is the base path itself, api/users/v1/idPTenant, with no action segment added.
        var path = $"{_basePath}" ?? string.Empty;

        // The tenant account id becomes the new IdP tenant's TenantId. No response type is
        // requested, so nothing comes back to the caller.
        var command = new CreateIdPTenantCommand
        {
            IdPTenant = new CreateIdPTenantRequestDto
            {
                Name = tenantName,
                TenantId = tenantAccountId
            }
        };

        await _downstreamApi.PostAsync<CreateIdPTenantCommand>(command, path);
    }

    public async Task<IReadOnlyCollection<IdPTenantViewModel>> GetIdPTenants()
    {
        var path = $"{_basePath}/GetAll";

        // This GET overload sends only the path, with no query object.
        var response = await _downstreamApi.GetAsync<IEnumerable<GetIdPTenantResponseDto>>(path);

        var result = new List<IdPTenantViewModel>();
        // A null response gives an empty collection. Otherwise each tenant DTO is converted in
        // response order, one awaited creator call at a time.
        if (response is not null)
        {
            foreach (var idpTenant in response)
            {
                result.Add(await _idPTenantViewModelCreator.CreateAsync(idpTenant));
            }
        }

        return result;
    }

    public async Task<IdPTenantViewModel?> GetTenantAccountById(Guid tenantAccountId)
    {
        var path = $"{_basePath}/GetById";
        // The tenant account id is sent as IdPTenantId in the query.
        var query = new GetIdPTenantByIdQuery()
        {
            IdPTenantId = tenantAccountId
        };
        var response = await _downstreamApi.GetAsync<GetIdPTenantByIdQuery, GetIdPTenantResponseDto>(query, path);

        // A null response maps to a null result, so callers must handle a missing tenant.
        // Otherwise the single DTO goes through the same creator that GetIdPTenants uses.
        return response is not null ? await _idPTenantViewModelCreator.CreateAsync(response) : null;
    }
}
