/*
 * Builds the Files inventory item for export from a Dossiers inventory item, copying most fields
 * across and deriving IsFinished, IsFailure and DocumentState. The document state goes through the
 * injected state creator unless the item is removed.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Enums;

namespace Brateria.Dossiers.V1.DossierExport.Creators;

[ScopedLifetime]
public class FilesInventoryItemDtoCreator : ICreator<InventoryItemDto, Files.Contracts.V1.File.Dto.InventoryItemDto>
{
    /// <summary>
    /// Converts the list item's state, and is called only when the item is not removed.
    /// </summary>
    private readonly ICreator<Dossiers.Contracts.V1.Document.Enums.DocumentState, Files.Contracts.V1.Document.Enums.DocumentState> _filesDocumentStateCreator;

    public FilesInventoryItemDtoCreator(ICreator<Dossiers.Contracts.V1.Document.Enums.DocumentState, Files.Contracts.V1.Document.Enums.DocumentState> filesDocumentStateCreator)
    {
        _filesDocumentStateCreator = filesDocumentStateCreator;
    }

    public async ValueTask<Files.Contracts.V1.File.Dto.InventoryItemDto> CreateAsync(InventoryItemDto source)
    {
        // Both the list item and its state are required, and either one missing throws
        // RequiredPropertyIsNullException.
        if (source.InventoryListItem == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.InventoryListItem));
        }

        if (source.InventoryListItem.DocumentState is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.InventoryListItem));
        }

        // Only Error and Failure count as failures.
        var isFailure =
            source.InventoryListItem.DocumentState is DocumentState.Error or DocumentState.Failure;

        // IsFinished is true when any attached file is of type Merged, and false when Files is
        // null or has no such file. A removed item reports IsRemoved as its state whatever its
        // stored state is. Otherwise the state, known to be non-null from the check above, is
        // mapped by the injected creator. IncludePageNumbers, SenderEmail and ReceiverEmail come
        // from the outer item, not from the list item.
        var inventoryItem = new Files.Contracts.V1.File.Dto.InventoryItemDto
        {
            Index = source.Index,
            InventoryListItem = new Files.Contracts.V1.File.Dto.InventoryListItemDto
            {
                FileName = source.InventoryListItem.FileName,
                IncludePageNumbers = source.IncludePageNumbers,
                OriginalFileName = source.InventoryListItem.OriginalFileName,
                IsAttachment = source.InventoryListItem.IsAttachment,
                RefusalGrounds = source.InventoryListItem.RefusalGrounds,
                OriginalFileCreatedBy = source.InventoryListItem.OriginalFileCreatedBy,
                OriginalFileCreationDate = source.InventoryListItem.OriginalFileCreationDate,
                OriginalFileLastModifiedDate = source.InventoryListItem.OriginalFileLastModifiedDate,
                PageCountStart = source.InventoryListItem.PageCountStart,
                PageCountEnd = source.InventoryListItem.PageCountEnd,
                IsFinished = source.Files?.Any(x => x.FileType == Dossiers.Contracts.V1.File.Enums.FileType.Merged) ??
                             false,
                IsPublic = source.InventoryListItem.IsPublic,
                Tags = source.InventoryListItem.Tags,
                Comment = source.InventoryListItem.Comment,
                Subsets = source.InventoryListItem.Subsets,
                DuplicateCount = source.InventoryListItem.DuplicateCount,
                IsFailure = isFailure,
                DocumentState = source.InventoryListItem.IsRemoved
                    ? Files.Contracts.V1.Document.Enums.DocumentState.IsRemoved
                    : await _filesDocumentStateCreator.CreateAsync(source.InventoryListItem.DocumentState.Value),
                IsDeduplicated = source.InventoryListItem.IsDeduplicated,
                IsRemoved = source.InventoryListItem.IsRemoved,
                DossierDocumentId = source.InventoryListItem.DossierDocumentId,
                SenderEmail = source.SenderEmail,
                ReceiverEmail = source.ReceiverEmail
            }
        };

        // Building the item awaits at most one call, the state conversion, and only for items that
        // are not removed.
        return inventoryItem;
    }
}
