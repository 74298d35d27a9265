/*
 * Adds index numbers, file names and running page numbers to the final anonymized files of one
 * dossier export, in place on disk. It checks the required command fields, then finds the export
 * folder under FilesRoot/tenant/dossier/Exports/FolderRoot. It fetches the dossier's export file
 * name setting once through the sender and uses ExportFileNameBuilder to rebuild each file's path
 * in the "Geanonimiseerd" subfolder. For each file, the annotation service first stamps the index
 * and/or file name, then the page numbers, with an offset carried from file to file. Failures are
 * logged and collected instead of stopping the loop, and are thrown together at the end as one
 * ValidationException.
 */
using System.Globalization;
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Exceptions;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Dto;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Query;
using Brateria.Dossiers.Contracts.V1.File.Enums;
using Brateria.Files.Configuration;
using Brateria.Files.Contracts.V1.Document.Enums;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.Helpers;
using Brateria.Files.Providers;
using Brateria.Files.Services;

namespace Brateria.Files.V1.File.CommandHandlers;

public class AddIndexAnnotationToFileCommandHandler : IRequestHandler<AddAnnotationToFileCommand>
{
    private readonly FileSettings _fileSettings;
    private readonly ISignedInUserProvider _signedInUserProvider;
    private readonly IFileAnnotationService _fileAnnotationService;
    private readonly ILogger<AddIndexAnnotationToFileCommandHandler> _logger;
    private readonly ISender _sender;

    public AddIndexAnnotationToFileCommandHandler(FileSettings fileSettings, ISignedInUserProvider signedInUserProvider, IFileAnnotationService fileAnnotationService, ILogger<AddIndexAnnotationToFileCommandHandler> logger, ISender sender)
    {
        _fileSettings = fileSettings;
        _signedInUserProvider = signedInUserProvider;
        _fileAnnotationService = fileAnnotationService;
        _logger = logger;
        _sender = sender;
    }

    public async Task Handle(AddAnnotationToFileCommand request, CancellationToken cancellationToken)
    {
        if (request.DossierId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.DossierId));
        }

        if (request.Inventory == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Inventory));
        }

        if (request.TenantId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.TenantId));
        }

        if (request.FolderRoot == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.FolderRoot));
        }

        // A VirtualTenantId takes priority; otherwise the tenant comes from the signed-in user's
        // tenant ExternalId.
        var tenantId = request.VirtualTenantId ?? (await _signedInUserProvider.GetAsync()).Tenant.ExternalId;
        // The dossier id is formatted with the nl-NL culture so the folder name does not depend on
        // the server's current culture.
        var exportsFolder = Path.Combine(_fileSettings.FilesRoot, tenantId.ToString(), request.DossierId.Value.ToString(new CultureInfo("nl-NL")), "Exports");
        // ResolveExportPath throws if FolderRoot points outside the exports folder, for example
        // "../other".
        var destinationFolder = ResolveExportPath(exportsFolder, request.FolderRoot);

        // Lazy filter: only inventory items with at least one FinalAnonymized file are visited, so
        // the First call below cannot throw.
        var anonymized_files = request.Inventory.Inventory.Where(f => f.Files.Any(a => a.FileType == FileType.FinalAnonymized));
        // Page numbering continues across files: if the first file reports 3 pages added, the next
        // file starts at 4.
        int offset = 1;

        var errors = new List<string>();

        // The setting is fetched once per request and reused to build every file's path.
        var query = new GetExportFileNameSettingByDossierIdQuery { DossierId = request.DossierId.Value };
        var exportFileNameSetting = await _sender.Send(query, cancellationToken);

        foreach (var inventoryItem in anonymized_files)
        {
            AnnotationPosition pagenumberPosition = AnnotationPosition.Footer;

            var file = inventoryItem.Files.First(f => f.FileType == FileType.FinalAnonymized);

            // Items without an inventory list item have no DossierDocumentId to build a path from,
            // so they are skipped.
            if (inventoryItem.InventoryListItem == null)
            {
                continue;
            }

            if (inventoryItem.InventoryListItem.DossierDocumentId == null || file.FileName == null)
            {
                // Skip files without a dossier document ID or file name (no changes made to these files)
                continue;
            }

            var filePath = ExportFileNameBuilder.Build(
                Path.Combine(destinationFolder, "Geanonimiseerd"),
                exportFileNameSetting,
                inventoryItem.Index,
                inventoryItem.InventoryListItem.DossierDocumentId.Value,
                file.FileName
            );

            // Cleared when the index or file name annotation fails, so that file gets no page
            // numbers either.
            var shouldAnnotatePageNumbers = true;

            // The stamped name is the built export file name without its extension, not the
            // original FileName.
            string? documentName = request.IncludeFilename ? Path.GetFileNameWithoutExtension(filePath) : null;

            if (request.IncludeIndexAnnotation == true || request.IncludeFilename == true)
            {
                try
                {
                    // The index is passed as an nl-NL string only when index annotation is
                    // requested, and null when only the file name is stamped.
                    await _fileAnnotationService.Annotate(filePath, request.IncludeIndexAnnotation == true ? inventoryItem.Index.ToString(new CultureInfo("nl-NL")) : null, request.AnnotationPosition, documentName, cancellationToken);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error annotating file {FilePath} with index {Index}, message: {Message}", filePath, inventoryItem.Index, ex.Message);
                    var annotationErrorMessage = BuildAnnotationErrorMessage(ex, filePath, GetAnnotationType(request));
                    AddError(errors, annotationErrorMessage);

                    // The page number step is skipped for this file, and the offset does not
                    // advance past its pages.
                    shouldAnnotatePageNumbers = false;
                }

                // Page numbers move to the header only when index or file name is requested in the
                // footer. In every other case they stay in the footer.
                if (request.AnnotationPosition == AnnotationPosition.Footer)
                {
                    pagenumberPosition = AnnotationPosition.Header;
                }
            }

            // This step runs even when no index or file name is requested; it then uses the
            // footer.
            if (request.IncludePageNumbers == true && shouldAnnotatePageNumbers)
            {
                try
                {
                    int pagesAdded = await _fileAnnotationService.AnnotatePageNumber(filePath, offset, pagenumberPosition, cancellationToken);
                    // The offset only advances on success, so after a failure the next file reuses
                    // the same starting number.
                    offset += pagesAdded;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error annotating file {FilePath} with index {Index}, message: {Message}", filePath, inventoryItem.Index, ex.Message);
                    var annotationErrorMessage = BuildAnnotationErrorMessage(ex, filePath, "paginanummers");
                    AddError(errors, annotationErrorMessage);
                }
            }
        }

        // Checked only after every file is processed, so one bad file does not stop the others
        // from being annotated.
        if (errors.Count > 0)
        {
            throw new ValidationException(errors);
        }
    }

    /// <summary>
    /// Turns an exception into a Dutch user message naming the annotation type and the file name
    /// without extension. The FileNotFoundException arm must stay before the IOException arm
    /// because it derives from IOException; in the other order it would get the generic "in use"
    /// message.
    /// </summary>
    private static string BuildAnnotationErrorMessage(Exception ex, string filePath, string annotationType)
    {
        var fileName = Path.GetFileNameWithoutExtension(filePath);

        return ex switch
        {
            FileNotFoundException => $"Er is een fout opgetreden tijdens het exporteren. Bestand niet gevonden bij het toevoegen van {annotationType}, bestandsnaam: {fileName}.",
            InvalidOperationException io when io.Message.Contains("Failed to load the document", StringComparison.OrdinalIgnoreCase)
                => $"Er is een fout opgetreden tijdens het exporteren. Het PDF-bestand is beschadigd of ongeldig bij het toevoegen van {annotationType}, bestandsnaam: {fileName}.",
            UnauthorizedAccessException => $"Er is een fout opgetreden tijdens het exporteren. Onvoldoende rechten voor het toevoegen van {annotationType}, bestandsnaam: {fileName}.",
            IOException => $"Er is een fout opgetreden tijdens het exporteren. Het bestand is niet beschikbaar voor {annotationType} (mogelijk in gebruik), bestandsnaam: {fileName}.",
            _ => $"Er is een fout opgetreden tijdens het exporteren bij het toevoegen van {annotationType}, bestandsnaam: {fileName}."
        };
    }

    /// <summary>
    /// Ignores blank messages, trims the rest, and adds a message only if an identical one (ordinal
    /// comparison) is not already in the list.
    /// </summary>
    private static void AddError(List<string> errors, string? errorMessage)
    {
        if (string.IsNullOrWhiteSpace(errorMessage))
        {
            return;
        }

        var trimmedMessage = errorMessage.Trim();

        if (!errors.Contains(trimmedMessage, StringComparer.Ordinal))
        {
            errors.Add(trimmedMessage);
        }
    }

    /// <summary>
    /// Picks the label used in error messages: both flags give "annotatie of bestandsnaam", only
    /// the file name gives "bestandsnaam", and anything else gives "annotatie".
    /// </summary>
    private static string GetAnnotationType(AddAnnotationToFileCommand request)
    {
        if (request.IncludeIndexAnnotation == true && request.IncludeFilename == true)
        {
            return "annotatie of bestandsnaam";
        }

        if (request.IncludeFilename == true)
        {
            return "bestandsnaam";
        }

        return "annotatie";
    }

    /// <summary>
    /// Normalizes both paths and rejects a result whose path relative to the exports folder is
    /// "..", starts with "../", or is rooted (another drive). An empty or "." folder name passes
    /// here and resolves to the exports folder itself.
    /// </summary>
    private static string ResolveExportPath(string exportsFolder, string folderName)
    {
        var basePath = Path.GetFullPath(exportsFolder);
        var fullPath = Path.GetFullPath(Path.Combine(basePath, folderName));
        var relativePath = Path.GetRelativePath(basePath, fullPath);

        if (relativePath == ".." || relativePath.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal) || Path.IsPathRooted(relativePath))
        {
            throw new ArgumentException("The folder must be located within the export folder.", nameof(folderName));
        }

        return fullPath;
    }
}
