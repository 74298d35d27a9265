/*
 * Serves file lookups and export downloads. Each download action sends a query through ISender,
 * rejects a response whose FileContent stream is null or unreadable, rewinds the stream to
 * position 0 and returns it as a file result with range processing on. The actions differ in how
 * they build the query, either bound from the query string or assembled from route values. They
 * also differ in the error for a bad stream (400 for the tenant query-string actions, 404 for the
 * rest) and in access, which is granted by tenant roles, the internal-use role, or an API key with
 * anonymous access allowed.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.Contracts.V1.File.Query;
using Brateria.DossierManager.Api.Attributes;
using Brateria.DossierManager.Api.Security;

namespace Brateria.DossierManager.Api.Controllers.Files.V1.File;

[Route("api/files/v1/file")]
[ApiController]
public class FileQueryController : ControllerBase
{
    private readonly ISender _sender;

    public FileQueryController(ISender sender)
    {
        _sender = sender;
    }

    /// <summary>
    /// Only the internal-use role may look up a file by its external id; the DTO is returned as the
    /// handler gives it.
    /// </summary>
    [HttpGet("GetByExternalId")]
    [Authorize(Roles = DossierManagerRole.IsInternalUseOnly)]
    public async ValueTask<GetFileResponseDto> GetFileByExternalId(GetFileByExternalIdQuery query)
    {
        return await _sender.Send(query);
    }
    [HttpGet("export/download")]
    [Authorize(Roles = $"{DossierManagerRole.IsTenantHandler}, {DossierManagerRole.IsTenantCoordinator}, {DossierManagerRole.IsTenantAdministrator}")]
    public async ValueTask<IActionResult> GetExportDownload([FromQuery] GetExportDownloadQuery query)
    {
        var response = await _sender.Send(query);
        // A null or unreadable stream yields 400 here, while the route-based and external actions
        // below answer 404 for the same case.
        if (response.FileContent == null || !response.FileContent.CanRead)
        {
            return BadRequest("Invalid file content.");
        }

        // The stream may be left at its end after being written, and File() sends from the current
        // position, so without this rewind the client could get an empty or truncated body.
        response.FileContent.Position = 0;

        // Range processing lets clients request byte ranges, and a missing content type falls back
        // to application/octet-stream.
        return File(
            response.FileContent,
            response.ContentType ?? "application/octet-stream",
            response.Filename,
            enableRangeProcessing: true);
    }

    /// <summary>
    /// Follows the same flow as the action above, but sends the part query, which also carries a
    /// part id.
    /// </summary>
    [HttpGet("export/download/part")]
    [Authorize(Roles = $"{DossierManagerRole.IsTenantHandler}, {DossierManagerRole.IsTenantCoordinator}, {DossierManagerRole.IsTenantAdministrator}")]
    public async ValueTask<IActionResult> GetExportDownloadPart([FromQuery] GetExportDownloadPartQuery query)
    {
        var response = await _sender.Send(query);
        if (response.FileContent == null || !response.FileContent.CanRead)
        {
            return BadRequest("Invalid file content.");
        }

        response.FileContent.Position = 0;

        return File(
            response.FileContent,
            response.ContentType ?? "application/octet-stream",
            response.Filename,
            enableRangeProcessing: true);
    }

    /// <summary>
    /// The :guid constraint keeps a non-GUID segment from matching this route at all, so the query
    /// is only ever built with a parsed Guid.
    /// </summary>
    [HttpGet("export/{exportId:guid}/download")]
    [Authorize(Roles = $"{DossierManagerRole.IsTenantHandler}, {DossierManagerRole.IsTenantCoordinator}, {DossierManagerRole.IsTenantAdministrator}")]
    public async ValueTask<IActionResult> GetExportDownloadById([FromRoute] Guid exportId)
    {
        var response = await _sender.Send(new DownloadDossierExportQuery { ExportId = exportId });
        if (response.FileContent == null || !response.FileContent.CanRead)
        {
            // An unusable stream is treated here as a missing export.
            return NotFound();
        }

        response.FileContent.Position = 0;

        return File(
            response.FileContent,
            response.ContentType ?? "application/octet-stream",
            response.Filename,
            enableRangeProcessing: true);
    }

    /// <summary>
    /// partId is a free-form string segment with no route constraint, and it is passed to the
    /// handler as given.
    /// </summary>
    [HttpGet("export/{exportId:guid}/download/part/{partId}")]
    [Authorize(Roles = $"{DossierManagerRole.IsTenantHandler}, {DossierManagerRole.IsTenantCoordinator}, {DossierManagerRole.IsTenantAdministrator}")]
    public async ValueTask<IActionResult> GetExportDownloadPartById(
        [FromRoute] Guid exportId,
        [FromRoute] string partId)
    {
        var response = await _sender.Send(new DownloadDossierExportPartQuery
        {
            ExportId = exportId,
            PartId = partId
        });

        if (response.FileContent == null || !response.FileContent.CanRead)
        {
            return NotFound();
        }

        response.FileContent.Position = 0;

        return File(
            response.FileContent,
            response.ContentType ?? "application/octet-stream",
            response.Filename,
            enableRangeProcessing: true);
    }

    /// <summary>
    /// This is the external counterpart of the two query-string downloads: [AllowAnonymous] skips
    /// the role check, [AuthorizeApiKey] is applied instead, and the external query also carries a
    /// VirtualTenantId.
    /// </summary>
    [HttpGet("export/download/external")]
    [AllowAnonymous]
    [AuthorizeApiKey]
    public async ValueTask<IActionResult> GetExportDownloadExternal([FromQuery] ExternalSystemGetExportDownloadQuery query)
    {
        // A missing PartId chooses the whole-export query, and any PartId value chooses the part
        // query. For example, PartId=null sends GetExportDownloadQuery, while PartId="2" sends
        // GetExportDownloadPartQuery with PartId "2".
        if (query.PartId is null)
        {
            var singleQuery = new GetExportDownloadQuery
            {
                DossierId = query.DossierId,
                FileName = query.FileName,
                VirtualTenantId = query.VirtualTenantId
            };

            // Like the other download actions, both branches here reset Position before
            // returning, so the stream is sent from its start.
            var singleResponse = await _sender.Send(singleQuery);
            if (singleResponse.FileContent is null || !singleResponse.FileContent.CanRead)
                return NotFound();

            singleResponse.FileContent.Position = 0;

            return File(
                singleResponse.FileContent,
                singleResponse.ContentType ?? "application/octet-stream",
                singleResponse.Filename,
                enableRangeProcessing: true);
        }

        // DossierId, FileName and VirtualTenantId are copied in both branches; only this branch
        // adds PartId.
        var partQuery = new GetExportDownloadPartQuery
        {
            DossierId = query.DossierId,
            FileName = query.FileName,
            PartId = query.PartId,
            VirtualTenantId = query.VirtualTenantId
        };

        var partResponse = await _sender.Send(partQuery);
        if (partResponse.FileContent is null || !partResponse.FileContent.CanRead)
            return NotFound();

        partResponse.FileContent.Position = 0;

        return File(
            partResponse.FileContent,
            partResponse.ContentType ?? "application/octet-stream",
            partResponse.Filename,
            enableRangeProcessing: true);
    }

    /// <summary>
    /// virtualTenantId is optional, and when it is absent the query is sent with a null
    /// VirtualTenantId, whereas the tenant-role action above sets none at all.
    /// </summary>
    [HttpGet("export/{exportId:guid}/download/external")]
    [AllowAnonymous]
    [AuthorizeApiKey]
    public async ValueTask<IActionResult> GetExportDownloadExternalById(
        [FromRoute] Guid exportId,
        [FromQuery] Guid? virtualTenantId)
    {
        var response = await _sender.Send(new DownloadDossierExportQuery
        {
            ExportId = exportId,
            VirtualTenantId = virtualTenantId
        });

        if (response.FileContent is null || !response.FileContent.CanRead)
            return NotFound();

        response.FileContent.Position = 0;

        return File(
            response.FileContent,
            response.ContentType ?? "application/octet-stream",
            response.Filename,
            enableRangeProcessing: true);
    }

    /// <summary>
    /// Combines the route-based part download with the API-key access and optional virtualTenantId
    /// of the action above.
    /// </summary>
    [HttpGet("export/{exportId:guid}/download/part/{partId}/external")]
    [AllowAnonymous]
    [AuthorizeApiKey]
    public async ValueTask<IActionResult> GetExportDownloadExternalPartById(
        [FromRoute] Guid exportId,
        [FromRoute] string partId,
        [FromQuery] Guid? virtualTenantId)
    {
        var response = await _sender.Send(new DownloadDossierExportPartQuery
        {
            ExportId = exportId,
            PartId = partId,
            VirtualTenantId = virtualTenantId
        });

        if (response.FileContent is null || !response.FileContent.CanRead)
            return NotFound();

        response.FileContent.Position = 0;

        return File(
            response.FileContent,
            response.ContentType ?? "application/octet-stream",
            response.Filename,
            enableRangeProcessing: true);
    }

}
