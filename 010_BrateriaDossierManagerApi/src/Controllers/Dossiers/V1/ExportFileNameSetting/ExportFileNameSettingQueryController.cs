/*
 * Reads the export file-name setting of a dossier by sending the query to MediatR and returning
 * the handler's DTO. It shares its route with the command controller, which uses POST, so the GET
 * verb is what selects this action. Coordinators, tenant administrators and global administrators
 * may call it.
 */
using System.Threading.Tasks;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Dto;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Query;
using Brateria.DossierManager.Api.Security;

namespace Brateria.DossierManager.Api.Controllers.Dossiers.V1.ExportFileNameSetting;

[Route("api/dossiers/v1/ExportFileNameSetting")]
[ApiController]
public class ExportFileNameSettingQueryController(ISender sender) : ControllerBase
{
    private readonly ISender _sender = sender;

    [Authorize(Roles = $"{IsTenantCoordinator.RoleName}, {IsTenantAdministrator.RoleName}, {IsGlobalAdmin.RoleName}")]
    [HttpGet]
    public async ValueTask<GetExportFileNameSettingResponseDto> GetExporFileNameSettingByDossierId(GetExportFileNameSettingByDossierIdQuery query)
    {
        var result = await _sender.Send(query);
        return result;
    }
}
