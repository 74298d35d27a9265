/*
 * Serves the dossier read endpoints under the same route as the command controller. Each action
 * sends a query object to MediatR and returns the handler's result, so no state is kept or shared
 * between calls. The read-only role is admitted at class level, and the management-information and
 * case-id actions narrow access further.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.Dossier.Query;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Dossiers.Contracts.V1.Inventory.Query;
using Brateria.DossierManager.Api.Security;

namespace Brateria.DossierManager.Api.Controllers.Dossiers.V1.Dossier;

/// <summary>
/// Unlike the command controller, this list also admits the read-only role, so any one of the four
/// roles opens the unrestricted queries.
/// </summary>
[Route("api/dossiers/v1/dossier")]
[Authorize(Roles = $"{IsTenantCoordinator.RoleName}, {IsTenantAdministrator.RoleName}, {IsTenantHandler.RoleName}, {IsReadOnly.RoleName}")]
[ApiController]
public class DossierQueryController(ISender sender) : ControllerBase
{
    private readonly ISender _sender = sender;

    [HttpGet("GetAll")]
    public async ValueTask<GetDossiersResult> GetAllDossiers([FromQuery] GetAllDossiersQuery query)
    {
        var result = await _sender.Send(query);
        return result;
    }
    
    [HttpGet("ThroughputDetails")]
    public async ValueTask<GetDossierThroughputDetailsResult> GetDossierThroughputDetails([FromQuery] GetDossierThroughputDetailsQuery query)
    {
        var result = await _sender.Send(query);
        return result;
    }
    
    /// <summary>
    /// Combined with the class check, only administrators and coordinators get management
    /// information, so handler and read-only users are refused.
    /// </summary>
    [Authorize(Roles = $"{IsTenantAdministrator.RoleName}, {IsTenantCoordinator.RoleName}")]
    [HttpGet("ManagementInformationDetails")]
    public async ValueTask<GetDossierManagementInformationDetailsResult> GetDossierManagementInformationDetails([FromQuery] GetDossierManagementInformationDetailsQuery query)
    {
        var result = await _sender.Send(query);
        return result;
    }

    [HttpGet("GetById")]
    public async Task<IActionResult> GetDossierById(GetDossierByIdQuery query)
    {
        var result = await _sender.Send(query);
        // A null result from the handler is answered with 401 Unauthorized, and any other result
        // is returned with 200 OK and the result as body.
        if (result is null)
            return Unauthorized();

        return Ok(result);
    }
    
    /// <summary>
    /// The caller is authenticated through the ExternalSystem scheme named here. Both role checks
    /// must pass, so only a coordinator or administrator is let through.
    /// </summary>
    [Authorize(AuthenticationSchemes = ExternalSystem.SchemeName, Roles = $"{IsTenantCoordinator.RoleName}, {IsTenantAdministrator.RoleName}")]
    [HttpGet("GetByCaseId")]
    public async ValueTask<GetDossierResponseDto> GetDossierByCaseId([FromQuery] GetDossierByCaseIdQuery query)
    {
        var result = await _sender.Send(query);
        return result;
    }
    
    [HttpGet("Owner")]
    public async ValueTask<GetDossierOwnerResponseDto> GetDossierOwnerById(GetDossierOwnerCommand query)
    {
        var result = await _sender.Send(query);
        return result;
    }
    
    [HttpGet("CompareJob")]
    public async ValueTask<GetCompareJobStateDto> GetCompareJobState(GetCompareJobStateQuery query)
    {
        var result = await _sender.Send(query);
        return result;
    }
    
    [HttpGet("config")]
    public async ValueTask<GetInventoryConfigResponseDto> GetDossierInventoryConfig(GetInventoryConfigQuery query)
    {
        var result = await _sender.Send(query);
        return result;
    }
}
