/*
 * Opens a finished dossier export zip for download. It rejects file names that could leave the
 * export folder, then builds the path from FilesRoot, tenant, dossier id, "Exports" and file name.
 * The tenant comes from VirtualTenantId when one is given, otherwise from the signed-in user's
 * tenant external id. After checking that the full path stays under the allowed root, it opens the
 * zip for shared reading and returns it in a response named after the request with ".zip".
 */
using System.Globalization;

using MediatR;

using Microsoft.Extensions.Logging;

using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Files.Configuration;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.Contracts.V1.File.Query;
using Brateria.Files.Providers;

namespace Brateria.Files.V1.File.QueryHandlers;

/// <summary>
/// Handle the <see cref="GetExportDownloadQuery"/> request.
/// </summary>
public class GetExportDownloadQueryHandler : IRequestHandler<GetExportDownloadQuery, GetExportDownloadResponseDto>
{
    private readonly ISignedInUserProvider _signedInUserProvider;
    private readonly FileSettings _fileSettings;
    private readonly ILogger<GetExportDownloadQueryHandler> _logger;

    public GetExportDownloadQueryHandler(ISignedInUserProvider signedInUserProvider, FileSettings fileSettings, ILogger<GetExportDownloadQueryHandler> logger)
    {
        _signedInUserProvider = signedInUserProvider;
        _fileSettings = fileSettings;
        _logger = logger;
    }

    /// <summary>
    /// Handles the <see cref="GetExportDownloadQuery"/> request.
    /// </summary>
    /// <param name="request"><see cref="GetExportDownloadQuery"/></param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    public async Task<GetExportDownloadResponseDto> Handle(GetExportDownloadQuery request, CancellationToken cancellationToken)
    {
        // Both null checks throw RequiredPropertyIsNullException before any path is built.
        if (request is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request));
        }

        if (request.FileName is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.FileName));
        }

        // Validate file name to prevent path traversal attacks
        if (request.FileName.Contains("..") ||
            request.FileName.Contains('/') ||
            request.FileName.Contains('\\') ||
            Path.IsPathFullyQualified(request.FileName))
        {
            throw new ArgumentException("Invalid file name provided", nameof(request));
        }
        
        string zipFullPath;

        // When a VirtualTenantId is given it names the tenant folder directly, and the signed-in
        // user is not read in that branch.
        if (request.VirtualTenantId != null)
        {
            // For example, with FilesRoot "/files", dossier 42 and file name "export-1", the file
            // opened later is "/files/<tenant>/42/Exports/export-1.zip". The ".zip" extension is
            // added only at the check and when opening.
            zipFullPath = Path.Combine(_fileSettings.FilesRoot, $"{request.VirtualTenantId}", request.DossierId.ToString(new CultureInfo("nl-NL")), "Exports", request.FileName);
        }
        else
        {
            var signedInUser  = await _signedInUserProvider.GetAsync();

            if (signedInUser is null)
            {
                throw new RequiredPropertyIsNullException(nameof(signedInUser));
            }

            zipFullPath = Path.Combine(_fileSettings.FilesRoot, signedInUser.Tenant.ExternalId.ToString(), request.DossierId.ToString(new CultureInfo("nl-NL")), "Exports", request.FileName);
        }

        // Ensure the export zip file is within the allowed directory
        string normalizedBasePath = Path.GetFullPath(zipFullPath + ".zip");
        // Both paths go through GetFullPath so that relative segments are resolved before they are
        // compared. Without a VirtualTenantId, the allowed prefix is FilesRoot itself.
        string allowedDirectoryPath = Path.GetFullPath(Path.Combine(_fileSettings.FilesRoot, request.VirtualTenantId?.ToString() ?? ""));
        
        // The prefix test is ordinal, so it is case-sensitive.
        if (!normalizedBasePath.StartsWith(allowedDirectoryPath, StringComparison.Ordinal))
        {
            throw new UnauthorizedAccessException("Access to file outside export directory is not allowed");
        }
        // The stream stays null when the zip is missing. The response then carries a null
        // FileContent instead of raising an error.
        FileStream? fileStream = null;

        try
        {
            // FileShare.Read lets other readers open the same zip at the same time. The stream is
            // not disposed here; it is handed to the caller through the response.
            fileStream = new FileStream(zipFullPath + ".zip", FileMode.Open, FileAccess.Read, FileShare.Read);

            if (_logger.IsEnabled(LogLevel.Debug))
            {
                _logger.LogDebug("Created zip for export for dossier id: {DossierId}", request.DossierId);
            }
        }
        catch (FileNotFoundException fileNotFoundException)
        {
            // Only FileNotFoundException is caught. If the dossier or Exports folder is missing,
            // FileStream throws DirectoryNotFoundException instead, and that exception propagates.
            if (_logger.IsEnabled(LogLevel.Debug))
            {
                _logger.LogDebug(fileNotFoundException, "File not found in path {DestinationPath}", zipFullPath);
            }
        }

        // ContentType is generic binary, and Filename is the requested name with ".zip" appended.
        var result = new GetExportDownloadResponseDto
        {
            ContentType = "application/octet-stream",
            Filename = $"{request.FileName}.zip",
            Extension = ".zip",
            FileContent = fileStream
        };

        return result;
    }
}
