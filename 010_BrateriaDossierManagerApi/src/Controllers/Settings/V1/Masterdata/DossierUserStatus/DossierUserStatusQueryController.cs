/*
 * Lists dossier user statuses for tenant users, binding the query from the query string and
 * returning the handler's result as is.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Dto;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Query;
using Brateria.DossierManager.Api.Security;

namespace Brateria.DossierManager.Api.Controllers.Settings.V1.Masterdata.DossierUserStatus;

/// <summary>
/// Reads are open to all four tenant roles, including read-only, while changes need the admin roles
/// required by the command controller.
/// </summary>
[Route("api/settings/v1/masterdata/dossieruserstatus")]
[Authorize(Roles = $"{DossierManagerRole.IsTenantAdministrator}, {DossierManagerRole.IsTenantCoordinator}, {DossierManagerRole.IsTenantHandler}, {DossierManagerRole.IsReadOnly}")]
[ApiController]
public class DossierUserStatusQueryController : ControllerBase
{
    private readonly ISender _sender;

    public DossierUserStatusQueryController(ISender sender)
    {
        _sender = sender;
    }

    /// <summary>
    /// [FromQuery] lets this GET carry its filter values in the URL.
    /// </summary>
    [HttpGet]
    public async ValueTask<IEnumerable<GetDossierUserStatusResponseDto>> GetDossierUserStatuses(
        [FromQuery] GetDossierUserStatusesQuery query)
    {
        return await _sender.Send(query);
    }
}
