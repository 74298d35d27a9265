/*
 * Exposes one read-only endpoint. It binds query-string parameters into a
 * GetSubsetUserStatusesQuery, hands it to MediatR and returns the handler's list of masterdata
 * DTOs unchanged.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.Settings.Contracts.V1.Masterdata.Dto;
using Brateria.Settings.Contracts.V1.Masterdata.SubsetUserStatus.Query;

namespace Brateria.DossierManager.Api.Controllers.Settings.V1.Masterdata.SubsetUserStatus;

/// <summary>
/// A caller needs any one of the listed roles. The names are split on commas and trimmed, so the
/// spaces after the commas are harmless.
/// </summary>
[Route("api/settings/v1/masterdata/subsetuserstatus")]
[Authorize(Roles = "IsTenantAdministrator, IsTenantCoordinator, IsTenantHandler, IsReadOnly")]
[ApiController]
public class SubsetUserStatusQueryController : ControllerBase
{
    private readonly ISender _sender;

    public SubsetUserStatusQueryController(ISender sender)
    {
        _sender = sender;
    }

    [HttpGet]
    public async ValueTask<IEnumerable<GetMasterdataResponseDto>> GetDossierUserStatuses([FromQuery] GetSubsetUserStatusesQuery query) => await _sender.Send(query);
}
