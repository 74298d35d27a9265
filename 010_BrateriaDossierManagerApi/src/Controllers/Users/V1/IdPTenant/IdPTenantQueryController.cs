/*
 * Reads IdP tenants for administrators. GetAll passes its query straight to MediatR.
 * GetTenantAccountById first resolves the signed-in user's own tenant and uses it to keep IdP
 * tenant administrators to that tenant.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Users.Contracts.V1.IdPTenant.Dto;
using Brateria.Users.Contracts.V1.IdPTenant.Query;
using Brateria.Users.Providers;

namespace Brateria.DossierManager.Api.Controllers.Users.V1.IdPTenant;

[Route("api/users/v1/idPTenant")]
[Authorize(Roles = "IsGlobalAdmin, IsIdpTenantAdmin")]
[ApiController]
public class IdPTenantQueryController : ControllerBase
{
    private readonly ISender _sender;
    private readonly ISignedInUserProvider _signedInUserProvider;

    public IdPTenantQueryController(ISender sender, ISignedInUserProvider signedInUserProvider)
    {
        _sender = sender;
        _signedInUserProvider = signedInUserProvider;
    }

    /// <summary>
    /// Both this attribute and the class attribute must pass, so only global administrators can
    /// list every tenant. An IdP tenant administrator without that role is refused.
    /// </summary>
    [Authorize(Roles = "IsGlobalAdmin")]
    [HttpGet("GetAll")]
    public async ValueTask<IEnumerable<GetIdPTenantResponseDto>> GetAll([FromQuery] GetAllIdPTenantsQuery query) => await _sender.Send(query);

    [Authorize(Roles = "IsGlobalAdmin, IsIdpTenantAdmin")]
    [HttpGet("GetById")]
    public async ValueTask<ActionResult<GetIdPTenantResponseDto>> GetTenantAccountById(GetIdPTenantByIdQuery query)
    {
        // The tenant lookup runs for every caller, including global administrators. A caller whose
        // tenant is not found gets an exception even when their role would allow the read.
        var signedInUser = _signedInUserProvider.GetSignedInUser();

        var tenantAccount = await _sender.Send(new GetIdPTenantByTenantIdQuery
        {
            IdPTenantId = signedInUser.TenantId
        });
        if (tenantAccount == null)
            throw new RequiredPropertyIsNullException("idPTenant");

        // Example: an IdP tenant administrator whose tenant Id is 5 and who asks for tenant 7
        // receives 403. The same caller asking for 5 proceeds, and a global administrator proceeds
        // either way.
        if (!User.IsInRole("IsGlobalAdmin") && User.IsInRole("IsIdpTenantAdmin") && tenantAccount.Id != query.IdPTenantId) return Forbid();

        var result = await _sender.Send(query);

        return result;
    }
}
