/*
 * Serves read access to virtual tenants and their users, scoped to the signed-in user's IdP
 * tenant. Every action resolves that IdP tenant through the sender and throws when it is missing.
 * Each then compares the tenant's Id with the IdP tenant named in the query or in the fetched
 * virtual tenant before answering. Global admins bypass these comparisons. In the Users action,
 * global admins are also switched to a separate all-users query.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Users.Contracts.V1.IdPTenant.Query;
using Brateria.Users.Contracts.V1.IdPTenant.Dto;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.Contracts.V1.VirtualTenant.Dto;
using Brateria.Users.Contracts.V1.VirtualTenant.Query;
using Brateria.Users.Providers;

namespace Brateria.DossierManager.Api.Controllers.Users.V1.VirtualTenant;

[Route("api/users/v1/tenant")]
[ApiController]
public class VirtualTenantQueryController : ControllerBase
{
    private readonly ISender _sender;
    private readonly ISignedInUserProvider _userProvider;

    public VirtualTenantQueryController(ISender sender, ISignedInUserProvider userProvider)
    {
        _sender = sender;
        _userProvider = userProvider;
    }

    [HttpGet("GetByIdPTenantId")]
    [Authorize(Roles = "IsGlobalAdmin, IsIdpTenantAdmin")]
    public async ValueTask<ActionResult<IEnumerable<GetVirtualTenantResponseDto>>> GetTenantsByIdPTenantId(
        GetVirtualTenantsByIdPTenantIdQuery query)
    {
        var signedInUser = _userProvider.GetSignedInUser();
        var getIdpTenantQuery = new GetIdPTenantByTenantIdQuery{IdPTenantId = signedInUser.TenantId};
        var idPTenant = await _sender.Send(getIdpTenantQuery);

        if (idPTenant == null)
        {
            throw new RequiredPropertyIsNullException(nameof(idPTenant));
        }
        
        // Global admins are excluded here by role. The comparison runs even when idPTenant.Id is
        // null, so a null Id against a set query IdPTenantId gives Forbid.
        if (!User.IsInRole("IsGlobalAdmin") && User.IsInRole("IsIdpTenantAdmin") && idPTenant.Id != query.IdPTenantId)
        {
            return Forbid();
        }
        
        var result = await _sender.Send(query);
        return Ok(result);
    }
    
    [HttpGet("GetById")]
    [Authorize(Roles = "IsTenantAdministrator, IsGlobalAdmin, IsTenantCoordinator, IsIdpTenantAdmin")]
    public async ValueTask<ActionResult<GetVirtualTenantResponseDto>> GetTenantById(
        GetVirtualTenantByIdQuery query)
    {
        // The virtual tenant is fetched first because its IdpTenantId is the value the ownership
        // check compares against.
        var result = await _sender.Send(query);
        
        var signedInUser = _userProvider.GetSignedInUser();
        var getIdpTenantQuery = new GetIdPTenantByTenantIdQuery{IdPTenantId = signedInUser.TenantId};
        var idPTenant = await _sender.Send(getIdpTenantQuery);

        if (idPTenant == null)
        {
            throw new RequiredPropertyIsNullException(nameof(idPTenant));
        }
        
        // A null result skips the check and is returned as is, whatever the caller's role. Tenant
        // administrators and coordinators are held to the same IdP tenant as IdP-tenant admins.
        if (!User.IsInRole("IsGlobalAdmin") && result != null && idPTenant.Id != result.IdpTenantId)
        {
            return Forbid();
        }
        
        return result;
    }
    
    [HttpGet("Users")]
    [Authorize(Roles = "IsTenantAdministrator, IsGlobalAdmin, IsIdpTenantAdmin, IsTenantCoordinator")]
    public async ValueTask<ActionResult<IEnumerable<UserResponseDto>>> GetUsersFromVirtualTenant(
        GetUsersFromVirtualTenantQuery query)
    {
        // Looks up the virtual tenant only to learn its IdpTenantId for the ownership check below.
        var virtualTenantQuery = new GetVirtualTenantByIdQuery {
            TenantId = query.TenantId
        };
        var virtualTenant = await _sender.Send(virtualTenantQuery);
        
        var signedInUser = _userProvider.GetSignedInUser();
        var getIdpTenantQuery = new GetIdPTenantByTenantIdQuery{IdPTenantId = signedInUser.TenantId};
        var idPTenant = await _sender.Send(getIdpTenantQuery);

        if (idPTenant == null)
        {
            throw new RequiredPropertyIsNullException(nameof(idPTenant));
        }

        // When no virtual tenant is found, the ownership check is skipped and the users query
        // still runs.
        if (virtualTenant != null && 
            !User.IsInRole("IsGlobalAdmin") && 
            idPTenant.Id != virtualTenant.IdpTenantId)
        {
            return Forbid();
        }
        
        // Non-global roles get the caller's query exactly as sent. Global admins get
        // GetAllUsersFromVirtualTenantQuery for the same TenantId instead.
        if (!User.IsInRole("IsGlobalAdmin"))
        {
            var result = await _sender.Send(query);
            return Ok(result);
            
        }
        else
        {
            var result = await _sender.Send(new GetAllUsersFromVirtualTenantQuery {
                TenantId = query.TenantId
            });
            return Ok(result);
        }
    }
}
