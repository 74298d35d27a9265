/*
 * Runs one stored dossier export from start to end. It loads the export settings by id and
 * announces the start. It builds a file inventory and syncs the titles of final anonymized files.
 * It then creates the export folder, can add annotations or file names, and can write an inventory
 * list. Validation errors from those three folder steps are collected instead of thrown at once,
 * so each step runs and every message is reported together. When the content is ready a
 * notification passes the folder on, and the export is read again to return its file name, size
 * and part data.
 */
using System.Diagnostics;
using System.Globalization;
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Exceptions;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.DossierExport.Command;
using Brateria.Dossiers.Contracts.V1.DossierExport.Dto;
using Brateria.Dossiers.Contracts.V1.DossierExport.Enums;
using Brateria.Dossiers.Contracts.V1.DossierExport.Notifications;
using Brateria.Dossiers.Contracts.V1.DossierExport.Query;
using Brateria.Files.Contracts.V1.Document.Enums;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Contracts.V1.File.Dto;
using FileContractInventoryListColumnDefDto = Brateria.Files.Contracts.V1.File.Dto.InventoryListColumnDefDto;

namespace Brateria.Dossiers.V1.DossierExport.Features.ProcessDossierExport;

/// <summary>
/// Processes an export that already exists, found by ExportId; its settings come from the stored
/// export, not from the command.
/// </summary>
public class ProcessDossierExportCommandHandler : IRequestHandler<ProcessDossierExportCommand, ProcessDossierExportResponseDto>
{
    private readonly ISender _sender;
    private readonly IPublisher _publisher;
    private readonly IExportBatchService _exportBatchService;
    private readonly ICreator<CreateInventoryResponseDto, CreateInventoryListCommand> _createInventoryListCommandCreator;
    private readonly ICreator<DossierExportAnnotationPosition, AnnotationPosition> _filesAnnotationPositionCreator;
    private readonly ICreator<Dictionary<string, DossierExportColumnDefinitionDto>, Dictionary<string, FileContractInventoryListColumnDefDto>> _filesInventoryListColumnMapCreator;
    private readonly ILogger<ProcessDossierExportCommandHandler> _logger;

    public ProcessDossierExportCommandHandler(
        ISender sender,
        IPublisher publisher,
        IExportBatchService exportBatchService,
        ICreator<CreateInventoryResponseDto, CreateInventoryListCommand> createInventoryListCommandCreator,
        ICreator<DossierExportAnnotationPosition, AnnotationPosition> filesAnnotationPositionCreator,
        ICreator<Dictionary<string, DossierExportColumnDefinitionDto>, Dictionary<string, FileContractInventoryListColumnDefDto>> filesInventoryListColumnMapCreator,
        ILogger<ProcessDossierExportCommandHandler> logger)
    {
        _sender = sender;
        _publisher = publisher;
        _exportBatchService = exportBatchService;
        _createInventoryListCommandCreator = createInventoryListCommandCreator;
        _filesAnnotationPositionCreator = filesAnnotationPositionCreator;
        _filesInventoryListColumnMapCreator = filesInventoryListColumnMapCreator;
        _logger = logger;
    }

    public async Task<ProcessDossierExportResponseDto> Handle(ProcessDossierExportCommand request, CancellationToken cancellationToken)
    {
        // Set just before the content-prepared notification. After that point an exception is
        // rethrown without a failure notification, so this handler never reports an export as both
        // prepared and failed.
        var contentPreparedPublished = false;

        try
        {
            var export = await _sender.Send(new GetDossierExportProcessingQuery
            {
                ExportId = request.ExportId
            }, cancellationToken);

            // A missing export goes to the outer catch like any other failure, so a failure
            // notification is still published for this ExportId.
            if (export == null)
            {
                throw new RequiredPropertyIsNullException(nameof(export));
            }

            // Published before any work starts, so every later failure in this method comes after
            // a started notification.
            await _publisher.Publish(new DossierExportStartedNotification
            {
                ExportId = request.ExportId,
                StartedAt = DateTime.UtcNow
            }, cancellationToken);

            // The inventory holds the files and tenant used by the batch, annotation and
            // inventory-list steps below, so it must exist before any of them run.
            var inventory = await GetInventory(export, cancellationToken);
            if (inventory.Inventory == null)
            {
                throw new RequiredPropertyIsNullException(nameof(inventory.Inventory));
            }

            // Uses the local clock with the nl-NL culture. Dots separate the time parts, and
            // milliseconds are included, so exports of one dossier started in different
            // milliseconds get different folder names.
            var folderTimestamp = DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss.fff", new CultureInfo("nl-NL"));
            // Gives the dossier id, a " - " separator, the timestamp, then " Export". All later
            // steps write under this one root.
            var folderRoot = $"{export.DossierId.ToString(new CultureInfo("nl-NL"))} - {folderTimestamp} Export";

            var errors = new List<string>();

            // Runs before any folder content is made. It is not wrapped like the steps below, so a
            // failure here goes straight to the outer catch.
            await _sender.Send(new SyncFinalAnonymizedFileTitlesCommand
            {
                DossierId = export.DossierId,
                SelectedDocuments = export.SelectedDocuments
            }, cancellationToken);

            var stopwatch = Stopwatch.StartNew();
            // Only ValidationException is caught. Its messages are stored and the following steps
            // still run, while any other exception ends processing.
            try
            {
                await _exportBatchService.CreateFromInventoryAsync(
                    folderRoot, export.DossierId, inventory, export.FromWorkflow, cancellationToken);
            }
            catch (ValidationException ex)
            {
                AddErrors(errors, ex.Errors);
            }
            stopwatch.Stop();
            _logger.LogInformation(
                "[DossierId={DossierId}] Created export batch folder in {ElapsedTime}ms.",
                export.DossierId, stopwatch.ElapsedMilliseconds);

            // Runs when annotations or page numbers are wanted together with an inventory list, or
            // whenever file names are wanted. For example, page numbers alone with no inventory
            // list and no file names skip this step.
            if (((export.IncludeAnnotation || export.IncludePageNumbers) && export.IncludeInventoryList) || export.IncludeFilename)
            {
                try
                {
                    await _sender.Send(new AddAnnotationToFileCommand
                    {
                        DossierId = export.DossierId,
                        Inventory = inventory,
                        FolderRoot = folderRoot,
                        TenantId = inventory.TenantId,
                        AnnotationPosition = await _filesAnnotationPositionCreator.CreateAsync(export.AnnotationPosition),
                        IncludePageNumbers = export.IncludePageNumbers,
                        VirtualTenantId = export.TenantExternalId,
                        IncludeIndexAnnotation = export.IncludeAnnotation,
                        IncludeFilename = export.IncludeFilename
                    }, cancellationToken);
                }
                catch (ValidationException ex)
                {
                    AddErrors(errors, ex.Errors);
                }
            }

            if (export.IncludeInventoryList)
            {
                try
                {
                    // The same stopwatch is reused, so only the batch and inventory-list steps are
                    // timed and the annotation step is not.
                    stopwatch.Restart();

                    var command = await _createInventoryListCommandCreator.CreateAsync(inventory);
                    if (command.Request == null)
                    {
                        throw new RequiredPropertyIsNullException(nameof(command.Request));
                    }

                    // These values are set on top of the creator's output, so the list is written
                    // to the same dossier and folder root as the batch.
                    command.Request.DossierId = export.DossierId;
                    command.Request.FolderRoot = folderRoot;
                    command.Request.ColumnMap = await _filesInventoryListColumnMapCreator.CreateAsync(export.ColumnMap);

                    await _sender.Send(command, cancellationToken);

                    stopwatch.Stop();
                    _logger.LogInformation("[DossierId={DossierId}] Created inventory list in {ElapsedTime}ms.", export.DossierId, stopwatch.ElapsedMilliseconds);
                }
                catch (ValidationException ex)
                {
                    AddErrors(errors, ex.Errors);
                }
            }

            // Any collected error stops the run before content is marked prepared. The outer catch
            // then publishes the joined validation message as the failure reason.
            if (errors.Count > 0)
            {
                throw new ValidationException(errors);
            }

            contentPreparedPublished = true;

            await _publisher.Publish(new DossierExportContentPreparedNotification
            {
                ExportId = request.ExportId,
                TenantExternalId = export.TenantExternalId,
                DossierId = export.DossierId,
                FolderRoot = folderRoot,
                BlockZipParts = export.BlockZipParts
            }, cancellationToken);

            // The export is read again so the result shows whatever the content-prepared
            // notification's handling saved. If the file name or size is still missing, null is
            // returned instead of a result.
            var exportAfterProcessing = await _sender.Send(new GetDossierExportProcessingQuery
            {
                ExportId = request.ExportId
            }, cancellationToken);

            if (exportAfterProcessing == null || exportAfterProcessing.FileName == null || !exportAfterProcessing.FileSize.HasValue)
            {
                return null;
            }

            return new ProcessDossierExportResponseDto
            {
                FileName = exportAfterProcessing.FileName,
                FileSize = exportAfterProcessing.FileSize.Value,
                IsZipParts = exportAfterProcessing.IsZipParts,
                PartCount = exportAfterProcessing.PartCount
            };
        }
        catch (Exception ex)
        {
            // Validation failures pass their own message on. Every other exception gets a fixed
            // generic message, so internal details are not put in the notification.
            if (!contentPreparedPublished)
            {
                await _publisher.Publish(new DossierExportFailedNotification
                {
                    ExportId = request.ExportId,
                    ErrorMessage = ex is Brateria.Core.Exceptions.ValidationException
                        ? ex.Message
                        : "Er is een fout opgetreden tijdens het exporteren.",
                    FailedAt = DateTime.UtcNow
                }, cancellationToken);
            }

            // The exception is rethrown unchanged, so callers still see the failure after the
            // notification.
            throw;
        }
    }

    /// <summary>
    /// Drops blank entries, trims the rest and skips exact duplicates. For example, " a ", "a" and
    /// "" give one entry, "a".
    /// </summary>
    private static void AddErrors(List<string> target, IEnumerable<string> source)
    {
        foreach (var item in source)
        {
            if (string.IsNullOrWhiteSpace(item))
            {
                continue;
            }

            var trimmed = item.Trim();
            if (!target.Contains(trimmed, StringComparer.Ordinal))
            {
                target.Add(trimmed);
            }
        }
    }

    /// <summary>
    /// Copies the export's file selection, ordering and inclusion flags into an inventory request.
    /// The inventory therefore follows the same options the export was saved with.
    /// </summary>
    private async Task<CreateInventoryResponseDto> GetInventory(GetDossierExportProcessingResponseDto export, CancellationToken cancellationToken)
    {
        return await _sender.Send(new CreateInventoryCommand
        {
            Inventory = new CreateInventoryRequestDto
            {
                SelectedDocuments = export.SelectedDocuments,
                IncludeAnonymizedFiles = export.IncludeAnonymizedFiles,
                IncludeIntermediateFiles = export.IncludeIntermediateFiles,
                IncludeOriginalFiles = export.IncludeOriginalFiles,
                IncludeInventoryList = export.IncludeInventoryList,
                DossierId = export.DossierId,
                OrderByFieldName = export.OrderByFieldName,
                SortAscending = export.SortAscending,
                IncludePageNumbers = export.IncludePageNumbers,
                VirtualTenantId = export.TenantExternalId
            }
        }, cancellationToken);
    }
}
