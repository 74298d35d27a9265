/*
 * Applies tenant-level updates for global and IdP-tenant admins. Each action first looks up the
 * IdP tenant of the signed-in user and throws if none is found. It then returns Forbid when an
 * IdP-tenant admin targets a virtual tenant whose IdpTenantId differs from that tenant's Id. Only
 * after these checks is the command sent.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Users.Contracts.V1.IdPTenant.Query;
using Brateria.Users.Contracts.V1.IdPTenant.Dto;
using Brateria.Users.Contracts.V1.VirtualTenant.Command;
using Brateria.Users.Contracts.V1.VirtualTenant.Dto;
using Brateria.Users.Providers;

namespace Brateria.DossierManager.Api.Controllers.Users.V1.VirtualTenant;

[Route("api/users/v1/tenant")]
[ApiController]
public class VirtualTenantCommandController : ControllerBase
{
    private readonly ISender _sender;
    private readonly ISignedInUserProvider _userProvider;

    public VirtualTenantCommandController(ISender sender, ISignedInUserProvider userProvider)
    {
        _sender = sender;
        _userProvider = userProvider;
    }
    
    [HttpPatch("UpdateName")]
    [Authorize(Roles = "IsGlobalAdmin, IsIdpTenantAdmin")]
    public async ValueTask<ActionResult<UpdateVirtualTenantNameResponseDto>> UpdateTenantName(
        UpdateVirtualTenantNameCommand command)
    {
        // Tenant ownership is taken from the signed-in user, not from anything in the request
        // body.
        var signedInUser = _userProvider.GetSignedInUser();
        var getIdpTenantQuery = new GetIdPTenantByTenantIdQuery{IdPTenantId = signedInUser.TenantId};
        var idPTenant = await _sender.Send(getIdpTenantQuery);

        if (idPTenant == null)
        {
            throw new RequiredPropertyIsNullException(nameof(idPTenant));
        }
        
        // The check runs only for users in the IdP-tenant admin role, and only when the looked-up
        // tenant has an Id. A user holding both admin roles is still checked. For example, Id 5
        // against a command IdpTenantId of 7 gives Forbid. A null VirtualTenant on the command
        // compares as null and also gives Forbid.
        if (User.IsInRole("IsIdpTenantAdmin") && idPTenant.Id.HasValue && idPTenant.Id != command.VirtualTenant?.IdpTenantId)
        {
            return Forbid();
        }
        
        var result = await _sender.Send(command);
        return Ok(result);
    }
    
    [HttpPatch("UpdateDeduplicate")]
    [Authorize(Roles = "IsGlobalAdmin, IsIdpTenantAdmin")]
    public async ValueTask<IActionResult> SetDeduplicateDossiersCommand(SetDeduplicateDossiersCommand command)
    {
        var signedInUser = _userProvider.GetSignedInUser();
        var getIdpTenantQuery = new GetIdPTenantByTenantIdQuery{IdPTenantId = signedInUser.TenantId};
        var idPTenant = await _sender.Send(getIdpTenantQuery);

        if (idPTenant == null)
        {
            throw new RequiredPropertyIsNullException(nameof(idPTenant));
        }
        
        // Same ownership rule as UpdateTenantName, applied before the deduplication setting is
        // sent.
        if (User.IsInRole("IsIdpTenantAdmin") && idPTenant.Id.HasValue && idPTenant.Id != command.VirtualTenant?.IdpTenantId)
        {
            return Forbid();
        }
        
        await _sender.Send(command);
        return Ok();
    }
}
