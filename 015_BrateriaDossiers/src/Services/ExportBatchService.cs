/*
 * Turns an inventory result into one export batch per file type and sends each to the Files API
 * through MediatR, reusing a single export file-name setting fetched once for the dossier. Each
 * batch gets a folder name derived from its file type. When requested, a JSON batch built from the
 * inventory's metadata follows. Validation messages and technical failures are collected rather
 * than stopping the run. After every send has been attempted they are raised together as one
 * ValidationException, while cancellation still escapes immediately.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Exceptions;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Dto;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Query;
using Brateria.Dossiers.Contracts.V1.File.Enums;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Contracts.V1.File.Dto;

namespace Brateria.Dossiers.Services;

/// <summary>
/// Builds export batches from an already created inventory and sends them to the Files API.
/// This service only performs the batch phase of an export.
/// </summary>
[ScopedLifetime]
public class ExportBatchService(ISender sender, ICreator<CreateInventoryResponseDto, Dictionary<FileType, Dictionary<Guid, BatchItemDto>>> createExportBatchItemsCreator, ICreator<FileType, string> createExportBatchFolderNameCreator, ILogger<ExportBatchService> logger) : IExportBatchService
{
    public async Task CreateFromInventoryAsync(string folderRoot, int dossierId, CreateInventoryResponseDto inventoryResult, bool includeJson, CancellationToken cancellationToken)
    {
        // Collects messages from every batch and from the JSON batch. It is inspected only after
        // all sends have been attempted.
        var errors = new List<string>();
        var exportBatches = await createExportBatchItemsCreator.CreateAsync(inventoryResult);
        // Fetched once, before the loop, so every batch is built with the same file-name setting.
        var exportFileNameSetting = await sender.Send(new GetExportFileNameSettingByDossierIdQuery
        {
            DossierId = dossierId
        }, cancellationToken);

        // One iteration per file type key, and its Guid-keyed inner dictionary is passed unchanged
        // as BatchItems.
        foreach (var batch in exportBatches)
        {
            // This call sits outside the try, so an exception here ends the whole method and the
            // remaining batches are not sent.
            var folderName = await createExportBatchFolderNameCreator.CreateAsync(batch.Key);

            // The filter on the second catch lets OperationCanceledException propagate, so
            // cancellation stops the loop instead of becoming an error message.
            try
            {
                await sender.Send(new CreateExportBatchCommand
                {
                    Batch = new CreateExportBatchRequestDto
                    {
                        BatchItems = batch.Value,
                        DossierId = dossierId,
                        FileFolderName = folderName,
                        FolderRoot = folderRoot,
                        ExportFileNameSetting = exportFileNameSetting,
                        VirtualTenantId = inventoryResult.TenantId
                    }
                }, cancellationToken);
            }
            catch (ValidationException ex)
            {
                // Merged through AddErrors, so a message repeated by several batches ends up in
                // the list once.
                AddErrors(errors, ex.Errors);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Batch phase keeps going and reports all technical failures together at the end.
                logger.LogError(ex, "Failed to create export batch for folder {FolderName} of dossier {DossierId}.", folderName, dossierId);
                // Gives one message per failed folder, while the exception details go only to the
                // log.
                errors.Add($"Er is een fout opgetreden tijdens het exporteren van map '{folderName}'.");
            }
        }

        // Runs after all file-type batches, even if some of them failed.
        if (includeJson)
        {
            try
            {
                // The items are built inside the try, so a null Inventory is reported through the
                // handlers below like any other JSON batch failure.
                await sender.Send(new CreateJsonBatchCommand
                {
                    Batch = new CreateJsonBatchRequestDto
                    {
                        DossierId = dossierId,
                        FileFolderName = "JSON",
                        FolderRoot = folderRoot,
                        BatchItems = CreateJsonItemsFromInventory(inventoryResult),
                        VirtualTenantId = inventoryResult.TenantId
                    }
                }, cancellationToken);
            }
            catch (ValidationException ex)
            {
                AddErrors(errors, ex.Errors);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                logger.LogError(ex, "Failed to create JSON batch for dossier {DossierId}.", dossierId);
                errors.Add("Er is een fout opgetreden tijdens het exporteren van JSON-bestanden.");
            }
        }

        // For example, two batches failing with the same validation text plus one technical
        // failure produce two entries: the text once and the folder message.
        if (errors.Count > 0)
        {
            throw new ValidationException(errors);
        }
    }

    /// <summary>
    /// Skips blank entries, trims the rest, and adds only values not already present by ordinal
    /// comparison. For example, " A", "A " and "a" yield "A" and "a".
    /// </summary>
    private static void AddErrors(List<string> target, IEnumerable<string> source)
    {
        foreach (var error in source)
        {
            if (string.IsNullOrWhiteSpace(error))
            {
                continue;
            }

            var normalized = error.Trim();
            if (!target.Contains(normalized, StringComparer.Ordinal))
            {
                target.Add(normalized);
            }
        }
    }

    /// <summary>
    /// Items lacking InventoryListItem or MetadataFields are skipped. An empty inventory still
    /// yields an empty list, which is sent.
    /// </summary>
    private static List<JsonItemDto> CreateJsonItemsFromInventory(CreateInventoryResponseDto inventoryResult)
    {
        if (inventoryResult.Inventory == null)
        {
            throw new RequiredPropertyIsNullException(nameof(inventoryResult.Inventory));
        }

        var items = new List<JsonItemDto>();
        foreach (var inventoryItem in inventoryResult.Inventory)
        {
            if (inventoryItem.InventoryListItem is null || inventoryItem.InventoryListItem.MetadataFields is null)
            {
                continue;
            }

            items.Add(new JsonItemDto
            {
                JsonData = inventoryItem.InventoryListItem.MetadataFields,
                DossierDocumentId = inventoryItem.InventoryListItem.DossierDocumentId
            });
        }

        return items;
    }
}
