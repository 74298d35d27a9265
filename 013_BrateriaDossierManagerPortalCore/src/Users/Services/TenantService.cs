/*
 * Gives the portal its tenant operations by sending commands and queries through the downstream
 * API handler and mapping replies with the injected creators. Tenant creation goes to the dossier
 * manager API. Renaming, lookups, user listing and the deduplicate setting go to virtual tenant
 * routes under the users API base path. Reads turn a null reply into null or an empty collection,
 * while creation throws because it must hand back an id. The two setting updates send PATCH
 * requests and return nothing.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Contracts.V1.Tenant.Command;
using Brateria.DossierManager.Contracts.V1.Tenant.Dto;
using Brateria.DossierManager.Portal.Core.Handlers;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.Contracts.V1.VirtualTenant.Command;
using Brateria.Users.Contracts.V1.VirtualTenant.Dto;
using Brateria.Users.Contracts.V1.VirtualTenant.Query;

namespace Brateria.DossierManager.Portal.Core.Users.Services;

/// <inheritdoc cref="ITenantService"/>
[ScopedLifetime]
internal sealed class TenantService : ITenantService
{
    private readonly IDownstreamApiHandler _downstreamApi;
    private readonly ICreator<GetVirtualTenantResponseDto, TenantViewModel> _tenantViewModelCreator;
    private readonly ICreator<UserResponseDto, UserViewModel> _userCreator;
    /// <summary>
    /// Base for the virtual tenant routes; CreateTenant does not use it.
    /// </summary>
    private readonly string _basePath = "api/users/v1/tenant";

    /// <summary>
    /// The constructor
    /// </summary>
    /// <param name="downstreamApi"></param>
    /// <param name="tenantViewModelCreator"></param>
    /// <param name="userCreator"></param>
    public TenantService(IDownstreamApiHandler downstreamApi, ICreator<GetVirtualTenantResponseDto, TenantViewModel> tenantViewModelCreator, ICreator<UserResponseDto, UserViewModel> userCreator)
    {
        _downstreamApi = downstreamApi;
        _tenantViewModelCreator = tenantViewModelCreator;
        _userCreator = userCreator;
    }

    /// <summary>
    /// Creates a new tenant based on a given idPTenantId and tenantName
    /// </summary>
    /// <param name="idPTenantId"></param>
    /// <param name="tenantName"></param>
    /// <returns></returns>
    public async Task<Guid> CreateTenant(Guid idPTenantId, string tenantName)
    {
        // The command nests a request DTO holding the IdP tenant id and the name.
        var newTenant = new CreateTenantCommand()
        {
            Tenant = new CreateTenantRequestDto()
            {
                IdPTenantId = idPTenantId,
                TenantName = tenantName
            }
        };

        // This path is on the dossier manager API, not under the users API base path used by the
        // other methods.
        var getCasesByTypeCodeApiPath = "api/dossiermanager/v1/tenant";
        var tenant = await _downstreamApi.PostAsync<CreateTenantCommand, CreateTenantResponseDto>(newTenant, getCasesByTypeCodeApiPath);

        // Both the reply and its nullable ExternalTenantId must be present to return an id.
        if (tenant is not null && tenant.ExternalTenantId is not null)
        {
            return tenant.ExternalTenantId.Value;
        }

        // A missing reply or id is raised as HttpRequestException rather than returned as a
        // default Guid.
        throw new HttpRequestException("Response was empty.");
    }

    /// <summary>
    /// Updates the tenantname based on a tenantId and a new name
    /// </summary>
    /// <param name="tenantId"></param>
    /// <param name="idpTenantId"></param>
    /// <param name="tenantName"></param>
    /// <returns></returns>
    public async Task UpdateTenantName(Guid tenantId, Guid idpTenantId, string tenantName)
    {
        // Renames the virtual tenant; both its own id and the IdP tenant id travel in the command.
        var getTenantsApiPath = _basePath + "/UpdateName";

        var updateVirtualTenantNameCommand = new UpdateVirtualTenantNameCommand()
        {
            VirtualTenant = new UpdateVirtualTenantNameRequestDto()
            {
                Name = tenantName,
                VirtualTenantId = tenantId,
                IdpTenantId = idpTenantId,
            }
        };

        // No reply is read; the call returns once the handler's PATCH completes.
        await _downstreamApi.PatchAsync(updateVirtualTenantNameCommand, getTenantsApiPath);
    }

    /// <summary>
    /// Looks up one virtual tenant and maps it through the tenant creator, returning null when the
    /// API reply is null.
    /// </summary>
    public async Task<TenantViewModel?> GetTenantById(Guid tenantId)
    {
        var getTenantByIdApiPath = _basePath + "/GetById";

        var getTenantByIdQuery = new GetVirtualTenantByIdQuery()
        {
            TenantId = tenantId
        };

        var apiResponse = await _downstreamApi.GetAsync<GetVirtualTenantByIdQuery, GetVirtualTenantResponseDto>(getTenantByIdQuery, getTenantByIdApiPath);

        if (apiResponse is not null)
        {
            return await _tenantViewModelCreator.CreateAsync(apiResponse);
        }

        return null;
    }

    /// <summary>
    /// Gets al the users based on a tenantId
    /// </summary>
    /// <param name="tenantId"></param>
    /// <returns></returns>
    public async Task<IEnumerable<UserViewModel>> GetUsersByTenantId(Guid tenantId)
    {
        var getUsersByTenantApiPath = _basePath + "/Users";

        // The query carries only the tenant id; the users of that virtual tenant come back as user
        // DTOs.
        var getTenantByIdQuery = new GetUsersFromVirtualTenantQuery()
        {
            TenantId = tenantId
        };

        var apiResponse = await _downstreamApi.GetAsync<GetUsersFromVirtualTenantQuery, IEnumerable<UserResponseDto>>(getTenantByIdQuery, getUsersByTenantApiPath);

        if (apiResponse is null)
        {
            // A null reply becomes an empty sequence, so callers can enumerate without a null
            // check.
            return [];
        }

        // Each user DTO is passed to the user creator through the SelectAsync extension, using the
        // creator's CreateAsync as the method group.
        return await apiResponse.SelectAsync(_userCreator.CreateAsync);
    }

    /// <summary>
    /// gets all tenants based on a given IdPTenantId
    /// </summary>
    /// <param name="idPTenantId"></param>
    /// <returns></returns>
    public async Task<IReadOnlyCollection<TenantViewModel>> GetTenantsByIdPTenantId(Guid idPTenantId)
    {
        // Lists every virtual tenant under one IdP tenant.
        var getTenantByIdApiPath = _basePath + "/GetByIdPTenantId";

        var getTenantsByIdPTenantIdQuery = new GetVirtualTenantsByIdPTenantIdQuery()
        {
            IdPTenantId = idPTenantId
        };

        var apiResponse = await _downstreamApi.GetAsync<GetVirtualTenantsByIdPTenantIdQuery, IEnumerable<GetVirtualTenantResponseDto>>(getTenantsByIdPTenantIdQuery, getTenantByIdApiPath);

        var result = new List<TenantViewModel>();

        if (apiResponse is not null)
        {
            // Tenants are mapped one at a time in reply order; a null reply leaves the list empty.
            foreach (var virtualTenant in apiResponse)
            {
                result.Add(await _tenantViewModelCreator.CreateAsync(virtualTenant));
            }
        }

        // Returned through the IReadOnlyCollection interface; the list is never null.
        return result;
    }

    /// <summary>
    /// Updates the deduplicate dossiers setting for a tenant
    /// </summary>
    /// <param name="idpTenantId"></param>
    /// <param name="virtualTenantId"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public async Task UpdateTenantDeduplicateDossiers(Guid idpTenantId, Guid virtualTenantId, bool value)
    {
        // Sets whether dossiers are deduplicated for one virtual tenant, sending the flag with
        // both tenant ids as a PATCH.
        var getTenantsApiPath = _basePath + "/UpdateDeduplicate";

        var command = new SetDeduplicateDossiersCommand()
        {
            VirtualTenant = new SetDeduplicateDossiersRequestDto()
            {
                Deduplicate = value,
                VirtualTenantId = virtualTenantId,
                IdpTenantId = idpTenantId,
            }
        };

        await _downstreamApi.PatchAsync(command, getTenantsApiPath);
    }
}
