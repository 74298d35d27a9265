/*
 * Turns an inventory response into export batch items grouped by file type, keyed by each file's
 * id. For each of the three file types it flattens inventory items into item and file pairs and
 * filters them. It keeps only pairs whose document state is set and whose item was not removed by
 * deduplication. Anonymized files are further limited by document state. Each surviving pair's
 * document state is converted to the files-side enum through the injected creator before the batch
 * item is built.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Document.Enums;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.File.Dto;
using Brateria.Dossiers.Contracts.V1.File.Enums;
using Brateria.Files.Contracts.V1.File.Dto;

namespace Brateria.Dossiers.V1.DossierExport.Creators;

[ScopedLifetime]
public class CreateExportBatchItemsCreator : ICreator<CreateInventoryResponseDto, Dictionary<FileType, Dictionary<Guid, BatchItemDto>>>
{
    private readonly ICreator<Contracts.V1.Document.Enums.DocumentState, Files.Contracts.V1.Document.Enums.DocumentState> _fileDocumentStateCreator;
    private readonly List<FileType> _fileTypes;

    public CreateExportBatchItemsCreator(ICreator<Contracts.V1.Document.Enums.DocumentState, Files.Contracts.V1.Document.Enums.DocumentState> fileDocumentStateCreator)
    {
        // This order sets the order in which file types are processed and added to the result.
        _fileTypes = [FileType.AnonymizedDocument, FileType.OriginalDocument, FileType.Completion];
        _fileDocumentStateCreator = fileDocumentStateCreator;
    }

    public async ValueTask<Dictionary<FileType, Dictionary<Guid, BatchItemDto>>> CreateAsync(CreateInventoryResponseDto source)
    {
        Dictionary<FileType, Dictionary<Guid, BatchItemDto>> result = [];
        foreach (FileType fileType in _fileTypes)
        {
            // Null when the response has no inventory, in which case the file type gets no entry
            // at all rather than an empty one. DistinctBy keeps the first pair per file id, so the
            // Add below cannot hit a duplicate key; a missing FileId throws here.
            var inventoryItems = source.Inventory?
                .Where(item => item.Files != null && item.Files.Any())
                .SelectMany(item => item.Files, (item, file) => new
                    {
                        item, file
                    })
                .Where(t => t.file.FileType == fileType)
                .Where(t => t.item.InventoryListItem != null && t.item.InventoryListItem.DocumentState.HasValue)
                .Where(t => !t.item.InventoryListItem.IsRemovedWithDeduplication)
                .DistinctBy(t => t.file.FileId!.Value)
                .ToList();
            if (inventoryItems == null) continue;

            Dictionary<Guid, BatchItemDto> finalBatchItems = new();
            foreach (var batchItem in inventoryItems)
            {
                // The filter above already excludes a null InventoryListItem, so this is a second
                // guard.
                if (batchItem.item.InventoryListItem == null) continue;

                // Anonymized files are only exported for Anonymized or Locked documents;
                // originals and completions pass in any state.
                if (batchItem.file.FileType == FileType.AnonymizedDocument &&
                    batchItem.item.InventoryListItem.DocumentState != DocumentState.Anonymized &&
                    batchItem.item.InventoryListItem.DocumentState != DocumentState.Locked)
                {
                    continue;
                }


                // The filter on DocumentState.HasValue means the null check inside this
                // initializer should not throw. For example, an item with an original and an
                // anonymized file in a state other than Anonymized or Locked yields only the
                // original file.
                finalBatchItems.Add(batchItem.file.FileId!.Value, new BatchItemDto
                {
                    Index = batchItem.item.Index,
                    DossierDocumentId = batchItem.item.InventoryListItem.DossierDocumentId,
                    FileName = batchItem.file.FileName,
                    ExternalId = batchItem.file.FileId,
                    DocumentState = await _fileDocumentStateCreator.CreateAsync(batchItem.item.InventoryListItem.DocumentState ?? throw new RequiredPropertyIsNullException(nameof(batchItem.item.InventoryListItem.DocumentState))),
                    IsRemoved = batchItem.item.InventoryListItem.IsRemoved
                });
            }

            // A file type whose pairs were all filtered out still gets an empty dictionary.
            result.Add(fileType, finalBatchItems);
        }

        return result;
    }
}
