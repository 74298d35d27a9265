/*
 * Serves one numbered part of a completed, split dossier export as a read-only stream. Handle asks
 * the dossier side through MediatR for the export's access data and rejects exports that are
 * missing, not Completed, not split into parts, or lacking a download path or file name. It then
 * appends the part id to the stored download path and passes the result to EnsureExportPath.
 * EnsureExportPath resolves that path under the configured files root and refuses any full path
 * that does not begin with that root. The opened stream goes back inside the response DTO, so the
 * caller owns it and must dispose it.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Contracts.V1.DossierExport.Dto;
using Brateria.Dossiers.Contracts.V1.DossierExport.Enums;
using Brateria.Dossiers.Contracts.V1.DossierExport.Query;
using Brateria.Files.Configuration;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.Contracts.V1.File.Query;

namespace Brateria.Files.V1.File.QueryHandlers;

/// <summary>
/// MediatR query handler for <see cref="DownloadDossierExportPartQuery"/>.
/// </summary>
public class DownloadDossierExportPartQueryHandler : IRequestHandler<DownloadDossierExportPartQuery, GetExportDownloadPartResponseDto>
{
    //
    // FIELDS
    //

    private readonly ISender _sender;
    /// <summary>
    /// FilesRoot is the base directory that every requested part path must resolve beneath.
    /// </summary>
    private readonly FileSettings _fileSettings;
    /// <summary>
    /// Used only to record rejected paths before the access exception is thrown.
    /// </summary>
    private readonly ILogger<DownloadDossierExportPartQueryHandler> _logger;


    //
    // CONSTRUCTOR
    //

    public DownloadDossierExportPartQueryHandler(ISender sender,
                                                 FileSettings fileSettings,
                                                 ILogger<DownloadDossierExportPartQueryHandler> logger)
    {
        _sender = sender;
        _fileSettings = fileSettings;
        _logger = logger;
    }


    //
    // INTERFACE IMPLEMENTATIONS
    //

    /// <inheritdoc />
    public async Task<GetExportDownloadPartResponseDto> Handle(DownloadDossierExportPartQuery request, CancellationToken cancellationToken)
    {
        // The lookup is keyed by both the export id and the virtual tenant id taken from the
        // request.
        GetDossierExportFileAccessResponseDto exportDto = await _sender.Send(new GetDossierExportFileAccessQuery
        {
            ExportId = request.ExportId,
            VirtualTenantId = request.VirtualTenantId
        }, cancellationToken);

        if (exportDto is null)
        {
            throw new RequiredPropertyIsNullException("export");
        }

        // Only a Completed export is served; any other status throws before the disk is touched.
        if (exportDto.Status != DossierExportStatus.Completed)
        {
            throw new InvalidOperationException("Export is not ready for download.");
        }

        // Single-file exports are rejected here because part files exist only when IsZipParts is
        // set.
        if (!exportDto.IsZipParts)
        {
            throw new InvalidOperationException("Export is not split into parts.");
        }

        if (string.IsNullOrWhiteSpace(exportDto.DownloadPath))
        {
            throw new RequiredPropertyIsNullException(nameof(exportDto.DownloadPath));
        }

        if (string.IsNullOrWhiteSpace(exportDto.FileName))
        {
            throw new RequiredPropertyIsNullException(nameof(exportDto.FileName));
        }

        // Do not use "Path.Combine(exportDto.DownloadPaht, $"{exportDto.FileName}.zip.{request.PartId}")"! The new filename wil start with an backslash (/). When this is given to the Path.Combine,
        // then it will discover this an absolute path instead of an relative path and will base it on the root (instead of combining it).
        var file = new FileStream(EnsureExportPath(exportDto.DownloadPath + "." + request.PartId), FileMode.Open, FileAccess.Read, FileShare.Read);

        // The client-facing name comes from FileName, not from DownloadPath; for example, FileName
        // "report" and PartId "003" give "report.zip.003".
        return new GetExportDownloadPartResponseDto
        {
            ContentType = "application/octet-stream",
            Extension = ".zip",
            FileContent = file,
            Filename = $"{exportDto.FileName}.zip.{request.PartId}"
        };
    }

    //
    // METHODS
    //

    private string EnsureExportPath(string relativePath)
    {
        // GetFullPath collapses any ".." segments, and a rooted relativePath replaces FilesRoot
        // entirely in Path.Combine; in either case the check below decides.
        string combinedPath = Path.GetFullPath(Path.Combine(_fileSettings.FilesRoot, relativePath));
        // The root is normalised the same way so the prefix comparison works on like-for-like
        // absolute paths.
        string allowedRoot = Path.GetFullPath(_fileSettings.FilesRoot);

        // The comparison is ordinal, so the resolved path must begin with the resolved root
        // character for character. Otherwise the requested relative path is logged and access is
        // refused.
        if (!combinedPath.StartsWith(allowedRoot, StringComparison.Ordinal))
        {
            _logger.LogWarning("Rejected access to export path outside file root: {Path}", relativePath);
            throw new UnauthorizedAccessException("Access to file outside export directory is not allowed");
        }

        return combinedPath;
    }
}
