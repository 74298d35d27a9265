/*
 * Serves one part of an export by building its path from the request itself rather than from
 * stored export data. After null checks, it refuses file names or part ids that contain ".." and
 * file names that are rooted. It then picks the tenant folder: the request's VirtualTenantId when
 * present, otherwise the signed-in user's tenant external id. The part file is
 * FilesRoot/tenant/dossier/Exports/FileName followed by ".zip." and the part id. It is opened
 * read-only and returned in the response for the caller to dispose.
 */
using System.Globalization;
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Files.Configuration;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.Contracts.V1.File.Query;
using Brateria.Files.DbModel;
using Brateria.Files.Providers;

namespace Brateria.Files.V1.File.QueryHandlers;

/// <summary>
/// MediatR query handler for <see cref="GetExportDownloadPartQuery"/>.
/// </summary>
public sealed class GetExportDownloadPartQueryHandler : IRequestHandler<GetExportDownloadPartQuery, GetExportDownloadPartResponseDto>
{
    // Fields
    private readonly ISignedInUserProvider _signedInUserProvider;
    /// <summary>
    /// FilesRoot is the first segment of every path this handler builds.
    /// </summary>
    private readonly FileSettings _fileSettings;
    /// <summary>
    /// Used only to record refused file names and part ids.
    /// </summary>
    private readonly ILogger<GetExportDownloadQueryHandler> _logger;


    //
    // CONSTRUCTOR
    //

    public GetExportDownloadPartQueryHandler(ISignedInUserProvider signedInUserProvider,
                                             FileSettings fileSettings,
                                             ILogger<GetExportDownloadQueryHandler> logger)
    {
        _signedInUserProvider = signedInUserProvider;
        _fileSettings = fileSettings;
        _logger = logger;
    }


    //
    // INTERFACE IMPLEMENTATIONS
    //

    /// <inheritdoc />
    public async Task<GetExportDownloadPartResponseDto> Handle(GetExportDownloadPartQuery request,
                                                               CancellationToken cancellationToken)
    {
        if (request is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request));
        }

        if (request.FileName is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.FileName));
        }

        if (request.PartId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.PartId));
        }

        // For example, FileName "../x" or PartId "1/../../y" is refused. A rooted FileName is
        // refused because Path.Combine would discard every segment before it.
        if (request.FileName.Contains("..") || request.PartId.Contains("..") || Path.IsPathRooted(request.FileName))
        {
            _logger.LogWarning("Suspicious file access attempt detected. FileName: {FileName}, PartId: {PartId}", request.FileName, request.PartId);
            throw new ArgumentException("Invalid file name provided", nameof(request));
        }

        string folderPath;

        // A VirtualTenantId in the request takes precedence over the signed-in user's tenant.
        if (request.VirtualTenantId.HasValue)
        {
            // DossierId is formatted with a fixed culture so the folder name does not vary with
            // the thread's culture; dossier 42 gives ".../42/Exports/report".
            folderPath = Path.Combine(_fileSettings.FilesRoot,
                                      request.VirtualTenantId!.Value.ToString(),
                                      request.DossierId.ToString(new CultureInfo("nl-NL")),
                                      "Exports",
                                      request.FileName);
        }
        else
        {
            DbModel.User? signedInUser = await _signedInUserProvider.GetAsync(); // the signedinuser can be null in certain senarios, when an admin wishes to download an export tied to another virtualtenant.
            // Without a virtual tenant id, the tenant folder can only come from a signed-in user,
            // so a null user throws.
            if (signedInUser is null)
            {
                throw new RequiredPropertyIsNullException(nameof(signedInUser));
            }

            // The folder uses the tenant's ExternalId, not its internal TenantId.
            folderPath = Path.Combine(_fileSettings.FilesRoot,
                                       signedInUser.Tenant.ExternalId.ToString(),
                                       request.DossierId.ToString(new CultureInfo("nl-NL")),
                                       "Exports",
                                       request.FileName);
        }

        // With folderPath ".../Exports/report" and PartId "002", this opens
        // ".../Exports/report.zip.002"; a missing file makes the FileStream constructor throw.
        var file = new FileStream(folderPath + ".zip." + request.PartId, FileMode.Open, FileAccess.Read, FileShare.Read);

        // The returned name matches the on-disk part name without its directories.
        return new GetExportDownloadPartResponseDto
        {
            ContentType = "application/octet-stream",
            Filename = request.FileName + ".zip." + request.PartId,
            Extension = ".zip",
            FileContent = file
        };
    }
}
