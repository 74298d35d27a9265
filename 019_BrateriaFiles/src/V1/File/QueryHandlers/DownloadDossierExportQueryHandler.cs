/*
 * Serves a completed dossier export as a single zip stream. Handle fetches the export's access
 * data through MediatR and requires a Completed status, a download path and a file name. It then
 * resolves the path with EnsureExportPath against the configured files root. A file missing from
 * disk does not fail the request: it is logged at debug level and the response carries a null
 * FileContent, which callers must handle. When the file opens, the stream passes to the caller,
 * who is responsible for disposing it.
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
/// MediatR query handler for <see cref="DownloadDossierExportQuery"/>.
/// </summary>
public class DownloadDossierExportQueryHandler : IRequestHandler<DownloadDossierExportQuery, GetExportDownloadResponseDto>
{
    //
    // FIELDS
    //

    private readonly ISender _sender;
    /// <summary>
    /// FilesRoot is the only directory tree from which export files may be opened.
    /// </summary>
    private readonly FileSettings _fileSettings;
    private readonly ILogger<DownloadDossierExportQueryHandler> _logger;


    //
    // CONSTRUCTOR
    //

    /// <summary>
    /// Initializes a new instance <see cref="DownloadDossierExportQueryHandler"/>.
    /// </summary>
    /// <param name="sender">MediatR sender.</param>
    /// <param name="fileSettings">File settings.</param>
    /// <param name="logger">Logger for this class.</param>
    public DownloadDossierExportQueryHandler(ISender sender,
                                             FileSettings fileSettings,
                                             ILogger<DownloadDossierExportQueryHandler> logger)
    {
        _sender = sender;
        _fileSettings = fileSettings;
        _logger = logger;
    }


    //
    // INTERFACE IMPLEMENTATIONS
    //

    /// <inheritdoc />
    public async Task<GetExportDownloadResponseDto> Handle(DownloadDossierExportQuery request, CancellationToken cancellationToken)
    {
        // Export metadata is requested by export id together with the request's virtual tenant id.
        GetDossierExportFileAccessResponseDto exportDto = await _sender.Send(new GetDossierExportFileAccessQuery
        {
            ExportId = request.ExportId,
            VirtualTenantId = request.VirtualTenantId
        }, cancellationToken);

        if (exportDto is null)
        {
            throw new RequiredPropertyIsNullException("export");
        }

        // Any status other than Completed throws, so partly written exports are never streamed.
        if (exportDto.Status != DossierExportStatus.Completed)
        {
            throw new InvalidOperationException("Export is not ready for download.");
        }

        if (string.IsNullOrWhiteSpace(exportDto.DownloadPath))
        {
            throw new RequiredPropertyIsNullException(nameof(exportDto.DownloadPath));
        }

        if (string.IsNullOrWhiteSpace(exportDto.FileName))
        {
            throw new RequiredPropertyIsNullException(nameof(exportDto.FileName));
        }

        // The stored DownloadPath is used as is, with no part suffix; an escaping path throws
        // UnauthorizedAccessException here.
        string fullPath = EnsureExportPath(exportDto.DownloadPath);

        // The stream stays null when the file is absent, and that null is how the response signals
        // a missing export file.
        FileStream? file = null;
        try
        {
            file = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
        catch (FileNotFoundException ex)
        {
            // Only FileNotFoundException is caught, so other IO errors such as
            // DirectoryNotFoundException or access denied still propagate. The IsEnabled check
            // skips building the log entry when debug logging is off.
            if (_logger.IsEnabled(LogLevel.Debug))
            {
                _logger.LogDebug(ex, "Export file not found for export id {ExportId}", request.ExportId);
            }
        }

        // The download name is FileName plus ".zip"; for example, "report" becomes "report.zip".
        return new GetExportDownloadResponseDto
        {
            ContentType = "application/octet-stream",
            Extension = ".zip",
            FileContent = file,
            Filename = $"{exportDto.FileName}.zip"
        };
    }

    //
    // METHODS
    //

    private string EnsureExportPath(string relativePath)
    {
        // Combining with the root and resolving gives the absolute path whose prefix is checked
        // below.
        string combinedPath = Path.GetFullPath(Path.Combine(_fileSettings.FilesRoot, relativePath));
        string allowedRoot = Path.GetFullPath(_fileSettings.FilesRoot);

        // A path that does not begin with the resolved root, compared ordinally, throws without
        // being logged.
        if (!combinedPath.StartsWith(allowedRoot, StringComparison.Ordinal))
        {
            throw new UnauthorizedAccessException("Access to file outside export directory is not allowed");
        }

        return combinedPath;
    }
}
