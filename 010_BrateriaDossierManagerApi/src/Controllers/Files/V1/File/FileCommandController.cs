/*
 * Routes file commands to ISender, with authorization set on each action rather than on the class,
 * so every action names its own roles or key check.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.DossierManager.Api.Attributes;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.DossierManager.Api.Security;

namespace Brateria.DossierManager.Api.Controllers.Files.V1.File;

[Route("api/files/v1/file")]
[ApiController]
public class FileCommandController : ControllerBase
{
    private readonly ISender _sender;

    public FileCommandController(ISender sender)
    {
        _sender = sender;
    }

    
    /// <summary>
    /// Only the internal-use role may create or update file records.
    /// </summary>
    [HttpPost]
    [Authorize(Roles = DossierManagerRole.IsInternalUseOnly)]
    public async ValueTask CreateOrUpdateFile(CreateOrUpdateFileCommand command)
    {
        await _sender.Send(command);
    }


    /// <summary>
    /// Returns an explicit 200 with no body once the handler finishes.
    /// </summary>
    [HttpPost("export/download/cleanup")]
    [Authorize(Roles = $"{DossierManagerRole.IsTenantHandler}, {DossierManagerRole.IsTenantCoordinator}, {DossierManagerRole.IsTenantAdministrator}")]
    public async ValueTask<IActionResult> CleanupExport(CleanupExportCommand command)
    {
        await _sender.Send(command);
        return Ok();
    }


    /// <summary>
    /// [AllowAnonymous] lifts the role checks and leaves [AuthorizeApiKey] on this action, which
    /// sends the same CleanupExportCommand as the action above.
    /// </summary>
    [HttpPost("export/download/cleanup/external")]
    [AllowAnonymous]
    [AuthorizeApiKey]
    public async ValueTask<IActionResult> ExternalSystemCleanupExport(CleanupExportCommand command)
    {
        await _sender.Send(command);
        return Ok();
    }
}
