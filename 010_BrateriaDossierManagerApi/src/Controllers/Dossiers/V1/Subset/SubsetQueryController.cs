/*
 * Serves read-only subset lookups: each GET action passes its query object to ISender and returns
 * the handler's result unchanged.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.Subset.Dto;
using Brateria.Dossiers.Contracts.V1.Subset.Query;
using Brateria.DossierManager.Api.Security;

namespace Brateria.DossierManager.Api.Controllers.Dossiers.V1.Subset;

/// <summary>
/// Adds the read-only role to the three tenant roles that the subset command controller allows.
/// </summary>
[Route("api/dossiers/v1/subset")]
[Authorize(Roles = $"{DossierManagerRole.IsTenantCoordinator}, {DossierManagerRole.IsTenantAdministrator}, {DossierManagerRole.IsTenantHandler}, {DossierManagerRole.IsReadOnly}")]
[ApiController]
public class SubsetQueryController : ControllerBase
{
    private readonly ISender _sender;

    public SubsetQueryController(ISender sender)
    {
        _sender = sender;
    }

    /// <summary>
    /// With no binding attribute, [ApiController] infers this complex parameter as coming from the
    /// request body, unlike the [FromQuery] parameters used in the file and status controllers.
    /// </summary>
    [HttpGet("GetByDossierId")]
    public async ValueTask<IEnumerable<GetSubsetResponseDto>> GetSubsetsByDossierId(GetSubsetsByDossierIdQuery query)
    {
        return await _sender.Send(query);
    }

    [HttpGet("GetById")]
    public async ValueTask<GetSubsetResponseDto> GetById(GetSubsetByIdQuery query)
    {
        return await _sender.Send(query);
    }

    [HttpGet("GetUsedTagsByDossierId")]
    public async ValueTask<GetTagsResponseDto> GetUsedTagsByDossierId(GetUsedSubsetTagsByDossierIdQuery query)
    {
        return await _sender.Send(query);
    }
}
