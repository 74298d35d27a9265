/*
 * Exposes tenant creation over HTTP by sending the bound command to MediatR and returning the
 * handler's CreateTenantResponseDto.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.DossierManager.Contracts.V1.Tenant.Command;
using Brateria.DossierManager.Contracts.V1.Tenant.Dto;

namespace Brateria.DossierManager.Api.Controllers.DossierManager.V1.Tenant;

[Route("api/dossiermanager/v1/tenant")]
[Authorize(Roles = "IsGlobalAdmin, IsIdpTenantAdmin")]
[ApiController]
public class TenantCommandController(ISender sender) : ControllerBase
{
    private readonly ISender _sender = sender;

    [HttpPost]
    [ProducesResponseType(StatusCodes.Status201Created)]
    public async ValueTask<CreateTenantResponseDto> CreateTenant(CreateTenantCommand command)
    {
        return await _sender.Send(command);
    }
    
}
