/*
 * Accepts a POST that creates an export file-name setting, sends the command through MediatR and
 * returns the handler's response DTO. The only access check is on the action, which admits
 * coordinators, tenant administrators and global administrators.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Command;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Dto;
using Brateria.DossierManager.Api.Security;

namespace Brateria.DossierManager.Api.Controllers.Dossiers.V1.ExportFileNameSetting;

[Route("api/dossiers/v1/ExportFileNameSetting")]
[ApiController]
public class ExportFileNameSettingCommandController(ISender sender) : ControllerBase
{
    private readonly ISender _sender = sender;

    [HttpPost]
    [Authorize(Roles = $"{IsTenantCoordinator.RoleName}, {IsTenantAdministrator.RoleName}, {IsGlobalAdmin.RoleName}")]
    public async ValueTask<CreateExportFileNameSettingResponseDto> GetFileByDocumentIdAndFileType(CreateExportFileNameSettingCommand command)
    {
        var result = await _sender.Send(command);
        return result;
    }
}
