/*
 * Rewrites the title held inside each listed file on disk. The handler gathers the distinct
 * external ids from the command and loads their disk-file records in one repository call. For each
 * requested entry it then looks up the record and hands its full path and new title to the title
 * service. A failure on one file does not stop the loop. Failures are collected as deduplicated
 * Dutch messages and thrown together as one ValidationException at the end.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Repository;
using Brateria.Files.Services;
using Brateria.Core.Exceptions;
using Brateria.Files.DbModel;
using System.Linq;

namespace Brateria.Files.V1.File.CommandHandlers;

public class SyncOriginalFileTitleCommandHandler : IRequestHandler<SyncOriginalFileTitleCommand>
{
    private readonly IFileRepository _repository;
    private readonly IExportFileTitleService _exportFileTitleService;
    private readonly ILogger<SyncOriginalFileTitleCommandHandler> _logger;

    public SyncOriginalFileTitleCommandHandler(
        IFileRepository repository, 
        IExportFileTitleService exportFileTitleService,
        ILogger<SyncOriginalFileTitleCommandHandler> logger)
    {
        _repository = repository;
        _exportFileTitleService = exportFileTitleService;
        _logger = logger;
    }

    public async Task Handle(SyncOriginalFileTitleCommand request, CancellationToken cancellationToken)
    {
        // ===== Preconditions =====
        if (request.Files == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Files));
        }

        // An empty list is a no-op and skips the repository call entirely.
        if (request.Files.Count == 0)
        {
            return;
        }
        
        // ===== Load business data =====
        var fileExternalIds = request.Files
            .Select(f => f.FileExternalId)
            .Distinct()
            .ToList();

        // The lookup assumes one disk record per external id. A duplicate id in the result makes
        // ToDictionary throw ArgumentException.
        var diskFiles = await _repository.GetDiskFilesAsync(fileExternalIds);
        var diskFileByExternalId = diskFiles.ToDictionary(f => f.FileExternalId);

        var errors = new List<string>();
        // Loops over the original list rather than the distinct ids, so a file listed twice is
        // synced twice and its later title is applied last.
        foreach (var fileToSync in request.Files)
        {
            // A record without a full path is handled the same as a missing record, because there
            // is no file to write to.
            if (!diskFileByExternalId.TryGetValue(fileToSync.FileExternalId, out var diskFile) || diskFile.FullName == null)
            {
                _logger.LogError("Missing source file while syncing title, fileExternalId: {FileExternalId}", 
                    fileToSync.FileExternalId);
                AddError(errors, "Er is een fout opgetreden tijdens het exporteren. Het bronbestand kon niet worden gevonden bij het bijwerken van de titel.");
                continue;
            }

            try
            {
                _exportFileTitleService.SyncTitle(diskFile.FullName, fileToSync.Title);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error syncing title for file {FilePath}, message: {Message}", diskFile.FullName, ex.Message);
                // The error message carries only the file name, not the full path, while the log
                // entry above keeps the full path.
                AddError(errors, BuildTitleErrorMessage(ex, diskFile.FullName));
            }
        }

        if (errors.Count > 0)
        {
            // Thrown only after every file has been attempted, so titles that were synced
            // successfully stay written even though the command fails.
            throw new ValidationException(errors);
        }
    }

    private static string BuildTitleErrorMessage(Exception ex, string filePath)
    {
        // For example, /exports/report.docx becomes report, with the folder and the extension
        // dropped.
        var safeFileName = Path.GetFileNameWithoutExtension(filePath);
        // Arm order matters: FileNotFoundException derives from IOException, so it must be matched
        // before the general IOException arm.
        return ex switch
        {
            FileNotFoundException => $"Er is een fout opgetreden tijdens het exporteren. Bestand niet gevonden bij het bijwerken van de titel, bestandsnaam: {safeFileName}.",
            UnauthorizedAccessException => $"Er is een fout opgetreden tijdens het exporteren. Onvoldoende rechten voor het bijwerken van de titel, bestandsnaam: {safeFileName}.",
            IOException => $"Er is een fout opgetreden tijdens het exporteren. Het bestand is niet beschikbaar voor het bijwerken van de titel (mogelijk in gebruik), bestandsnaam: {safeFileName}.",
            _ => $"Er is een fout opgetreden tijdens het exporteren bij het bijwerken van de titel, bestandsnaam: {safeFileName}."
        };
    }

    private static void AddError(ICollection<string> errors, string errorMessage)
    {
        // Blank messages are dropped. Other messages are trimmed and compared ordinally, so
        // several missing-source failures share one fixed message, and title errors merge only
        // when both the exception kind and the file name match.
        if (string.IsNullOrWhiteSpace(errorMessage))
        {
            return;
        }

        var normalized = errorMessage.Trim();
        if (!errors.Contains(normalized, StringComparer.Ordinal))
        {
            errors.Add(normalized);
        }
    }
}
