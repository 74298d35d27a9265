/*
 * Serves dossier exports in two ways. The first is a direct download streamed from the files API.
 * The second is a tracked export that is started and polled through the dossier service and then
 * downloaded. Tracked downloads can run anonymously because a signed token stands in for the
 * session. ProxyTrackedDownloadAsync checks that the token matches the export and the part,
 * forwards any Range header downstream, and then either copies the downstream status, headers and
 * body into the response or turns the downstream error into ProblemDetails.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.DossierManager.Portal.Core.Dossiers.Services;
using Brateria.DossierManager.Portal.Core.Exports.ViewModels;
using Brateria.DossierManager.Portal.Core.Exports.Services;
using Brateria.DossierManager.Portal.Core.Handlers;
using Brateria.DossierManager.Contracts.V1.Dossier.Dto;
using Brateria.Files.Contracts.V1.File.Query;

namespace Brateria.DossierManager.Portal.Controllers
{
    /// <summary>
    /// Every action requires one of the listed roles, except the two download actions, which
    /// override this with AllowAnonymous.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    [Authorize(Roles = "IsTenantAdministrator, IsTenantCoordinator, IsTenantHandler, IsGlobalAdmin")]
    public class ExportController : ControllerBase
    {
        private readonly IDownstreamApiHandler _downstreamApi;
        private readonly IDossierService _dossierService;
        private readonly ITrackedExportDownloadTokenService _trackedExportDownloadTokenService;
        private readonly ITrackedExportDownloadService _trackedExportDownloadService;

        public ExportController(
            IDownstreamApiHandler downstreamApi,
            IDossierService dossierService,
            ITrackedExportDownloadTokenService trackedExportDownloadTokenService,
            ITrackedExportDownloadService trackedExportDownloadService)
        {
            _downstreamApi = downstreamApi;
            _dossierService = dossierService;
            _trackedExportDownloadTokenService = trackedExportDownloadTokenService;
            _trackedExportDownloadService = trackedExportDownloadService;
        }

        [HttpGet]
        public async Task<IActionResult> Export(int dossierId, string fileName)
        {
            // Relative path on the downstream files API. The query object carries the dossier and
            // file name.
            var relativeUrl = "api/files/v1/file/export/download";

            var getExportFileQuery = new GetExportDownloadQuery
            {
                DossierId = dossierId,
                FileName = fileName
            };

            var stream = await _downstreamApi.GetExportStreamAsync(getExportFileQuery, relativeUrl);

            // The stream is sent as a generic binary with fileName as the suggested download name.
            return File(stream, "application/octet-stream", fileName);
        }

        [HttpPost("tracked")]
        public async Task<ActionResult<TrackedDossierExportStartResponseViewModel>> StartTrackedExport(
            [FromBody] CreateExportRequestDto request)
        {
            var response = await _dossierService.RequestTrackedExportAsync(request);

            return Ok(response);
        }

        [HttpGet("tracked/{exportId:guid}")]
        public async Task<ActionResult<PortalTrackedDossierExportStatusViewModel>> GetTrackedExportStatus(Guid exportId)
        {
            // A null view model means the service did not find the export, and it becomes a 404.
            var viewModel = await _dossierService.GetTrackedExportStatusAsync(exportId);
            if (viewModel == null)
            {
                return NotFound();
            }

            return Ok(viewModel);
        }

        /// <summary>
        /// Anonymous because the link may be opened without a portal session; the token query
        /// parameter is the only authorization.
        /// </summary>
        [AllowAnonymous]
        [HttpGet("tracked/{exportId:guid}/download")]
        public Task<IActionResult> DownloadTrackedExport(Guid exportId, [FromQuery] string token, CancellationToken cancellationToken)
        {
            return ProxyTrackedDownloadAsync(exportId, partId: null, token, cancellationToken);
        }

        [AllowAnonymous]
        [HttpGet("tracked/{exportId:guid}/download/part/{partId}")]
        public Task<IActionResult> DownloadTrackedExportPart(Guid exportId, string partId, [FromQuery] string token, CancellationToken cancellationToken)
        {
            return ProxyTrackedDownloadAsync(exportId, partId, token, cancellationToken);
        }

        private async Task<IActionResult> ProxyTrackedDownloadAsync(Guid exportId, string? partId, string token, CancellationToken cancellationToken)
        {
            // The token must validate and yield a payload. The payload's export id must equal the
            // route id, and its part id must equal the route part. Any mismatch gives 401 before
            // anything goes downstream.
            if (!_trackedExportDownloadTokenService.TryValidateToken(token, out var payload, out var reason) || payload is null)
            {
                return Unauthorized(CreateProblemDetails(StatusCodes.Status401Unauthorized, "Invalid tracked export token.", reason));
            }

            if (payload.ExportId != exportId)
            {
                return Unauthorized(CreateProblemDetails(StatusCodes.Status401Unauthorized, "Tracked export token does not match this export."));
            }

            // A whole-export token carries a null PartId, which equals the null partId of the
            // whole-export route. For example, a token issued for part "a1" gives 401 on the
            // whole-export route, while "A1" on the part route matches because case is ignored.
            if (!string.Equals(payload.PartId, partId, StringComparison.OrdinalIgnoreCase))
            {
                return Unauthorized(CreateProblemDetails(StatusCodes.Status401Unauthorized, "Tracked export token does not match this export part."));
            }

            // Only the first Range header value is forwarded, so resumed or partial downloads are
            // served downstream. The response is disposed when this method returns, after it has
            // been streamed or read.
            using var downstreamResponse = partId is null
                ? await _trackedExportDownloadService.DownloadAsync(exportId, payload.VirtualTenantId, Request.Headers.Range.FirstOrDefault(), cancellationToken)
                : await _trackedExportDownloadService.DownloadPartAsync(exportId, partId, payload.VirtualTenantId, Request.Headers.Range.FirstOrDefault(), cancellationToken);

            if (downstreamResponse.IsSuccessStatusCode || downstreamResponse.StatusCode == System.Net.HttpStatusCode.PartialContent)
            {
                return await StreamDownstreamResponseAsync(downstreamResponse, cancellationToken);
            }

            return await MapDownstreamErrorAsync(downstreamResponse, cancellationToken);
        }

        private async Task<IActionResult> StreamDownstreamResponseAsync(HttpResponseMessage downstreamResponse, CancellationToken cancellationToken)
        {
            // Status and headers are set before the body is copied, because once writing starts
            // they can no longer change.
            Response.StatusCode = (int)downstreamResponse.StatusCode;
            CopyHeaders(downstreamResponse);

            await using var stream = await downstreamResponse.Content.ReadAsStreamAsync(cancellationToken);
            await stream.CopyToAsync(Response.Body, cancellationToken);
            // EmptyResult stops MVC from writing anything further to a body that has already been
            // sent.
            return new EmptyResult();
        }

        private async Task<IActionResult> MapDownstreamErrorAsync(HttpResponseMessage downstreamResponse, CancellationToken cancellationToken)
        {
            var detail = await ReadBodyAsync(downstreamResponse, cancellationToken);

            // The downstream service reports these two cases as 500 with a known message. Matching
            // the text turns them into 409 and 400. For example, a 500 whose body contains "not
            // ready for download" becomes 409.
            if (downstreamResponse.StatusCode == System.Net.HttpStatusCode.InternalServerError
                && detail?.Contains("not ready for download", StringComparison.OrdinalIgnoreCase) == true)
            {
                return Conflict(CreateProblemDetails(StatusCodes.Status409Conflict, "Export is not ready for download.", detail));
            }

            if (downstreamResponse.StatusCode == System.Net.HttpStatusCode.InternalServerError
                && detail?.Contains("not split into parts", StringComparison.OrdinalIgnoreCase) == true)
            {
                return BadRequest(CreateProblemDetails(StatusCodes.Status400BadRequest, "Export part is not available.", detail));
            }

            // Any other status, 404 included, is passed on with the downstream body as the detail.
            return StatusCode(
                (int)downstreamResponse.StatusCode,
                CreateProblemDetails((int)downstreamResponse.StatusCode, "Tracked export download failed.", detail));
        }

        private void CopyHeaders(HttpResponseMessage downstreamResponse)
        {
            foreach (var header in downstreamResponse.Headers)
            {
                if (!ShouldSkipHeader(header.Key))
                {
                    Response.Headers[header.Key] = header.Value.ToArray();
                }
            }

            // Content headers such as Content-Type, Content-Length and Content-Range are copied
            // after the response headers, so if a name appears in both, the content value wins.
            foreach (var header in downstreamResponse.Content.Headers)
            {
                if (!ShouldSkipHeader(header.Key))
                {
                    Response.Headers[header.Key] = header.Value.ToArray();
                }
            }
        }

        /// <summary>
        /// Transfer-Encoding and Connection are hop-by-hop headers that the server sets for its own
        /// connection, so they are not copied from downstream.
        /// </summary>
        private static bool ShouldSkipHeader(string headerName)
            => headerName.Equals("transfer-encoding", StringComparison.OrdinalIgnoreCase)
                || headerName.Equals("connection", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// A null body gives null, and the callers' null-conditional Contains checks treat that as
        /// no match.
        /// </summary>
        private static async Task<string?> ReadBodyAsync(HttpResponseMessage downstreamResponse, CancellationToken cancellationToken)
        {
            if (downstreamResponse.Content is null)
            {
                return null;
            }

            return await downstreamResponse.Content.ReadAsStringAsync(cancellationToken);
        }

        /// <summary>
        /// Builds the problem body for every error this controller returns; detail is left null
        /// when nothing more is known.
        /// </summary>
        private static ProblemDetails CreateProblemDetails(int statusCode, string title, string? detail = null)
            => new()
            {
                Status = statusCode,
                Title = title,
                Detail = detail
            };
    }
}
