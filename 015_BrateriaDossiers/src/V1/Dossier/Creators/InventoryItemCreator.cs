/*
 * Builds an inventory entry for one document: a list item that describes the document, plus the
 * file DTOs that go with it. Which files are included depends on the document's state. A removed
 * document exposes only its original file. A document that is neither anonymized nor locked but
 * already has a final anonymized file has that file hidden. Every other document exposes all its
 * files. File DTOs come from the injected file creator, and the state enum is translated by the
 * state creator.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.File.Dto;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.V1.Dossier.Creators;

[ScopedLifetime]
public class InventoryItemCreator : ICreator<Domain.Entities.Document, InventoryItemDto>
{
    private readonly ICreator<Domain.Entities.File, GetFileResponseDto> _fileResponseDtoCreator;
    private readonly ICreator<DocumentState, Contracts.V1.Document.Enums.DocumentState> _documentStateCreator;
    
    public InventoryItemCreator(ICreator<Domain.Entities.File, GetFileResponseDto> fileResponseDtoCreator, ICreator<DocumentState, Contracts.V1.Document.Enums.DocumentState> documentStateCreator)
    {
        _fileResponseDtoCreator = fileResponseDtoCreator;
        _documentStateCreator = documentStateCreator;
    }
    
    public async ValueTask<InventoryItemDto> CreateAsync(Domain.Entities.Document source)
    {
        // A document is an attachment only if it has a parent id and its hierarchy string has more
        // than one dot-separated segment. For example, "12.40" gives two segments and true, while
        // "12" gives one segment and false. With no parent id, the hierarchy string is never read.
        var isAttachment = source.ParentDocumentId != null && source.HierarchyString.Split(".").Length > 1;

        // For removed documents, the refusal grounds and the comment come from the removal fields.
        // The grounds become a one-element array, or an empty array when none was recorded. A
        // missing IsRemovedWithDeduplication counts as false.
        var inventoryListItem = new InventoryListItemDto()
        {
            FileName = source.FileName,
            OriginalFileName = source.OriginalFileName,
            IsAttachment = isAttachment,
            RefusalGrounds = source.IsRemoved ? source.RefusalGroundsFromRemoving == null ? Array.Empty<string>() : [source.RefusalGroundsFromRemoving] : source.RefusalGrounds,
            OriginalFileCreatedBy = source.OriginalFileCreatedBy,
            OriginalFileCreationDate = source.OriginalFileCreationDate,
            OriginalFileLastModifiedDate = source.OriginalFileLastModifiedDate,
            PageCountStart = source.PageCountStart,
            PageCountEnd = source.PageCountEnd,
            DocumentState = await _documentStateCreator.CreateAsync(source.State),
            DuplicateCount = source.DuplicateCount,
            IsPublic = source.IsPublic,
            Tags = source.Tags,
            IsDeduplicated = source.IsDeduplicated,
            Comment = source.IsRemoved ? source.CommentFromRemoving : source.Comment,
            IsRemoved = source.IsRemoved,
            IsRemovedWithDeduplication = source.IsRemovedWithDeduplication.GetValueOrDefault(),
            DossierDocumentId = source.DocumentId,
            Subsets = source.Subsets.Select(s => s.Name).ToArray(),
            MetadataFields = source.MetadataFields
        };

        if (source.IsRemoved)
        {
            var files = new List<GetFileResponseDto>();

            // Find returns only the first original file, or null. When there is none, the removed
            // document's entry has an empty file list.
            var removedRedactedFile = source.Files.Find(f => f.FileType == FileType.OriginalFile);
            if (removedRedactedFile is not null)
            {
                 files.Add(await _fileResponseDtoCreator.CreateAsync(removedRedactedFile));
            }
            
            return new InventoryItemDto()
            {
                InventoryListItem = inventoryListItem,
                Files = files
            };
        }
        
        // Anonymized and locked documents skip this branch, so they always fall through and list
        // every file, final anonymized ones included.
        if (source.State is not (DocumentState.Anonymized or DocumentState.Locked))
        {
            if (source.Files.Any(f => f.FileType == FileType.FinalAnonymized))
            {
                var files = new List<GetFileResponseDto>();

                // Files are converted one at a time in their stored order, and every final
                // anonymized file is skipped.
                foreach (var file in source.Files)
                {
                    if (file.FileType == FileType.FinalAnonymized)
                    {
                        continue;
                    }
                    files.Add(await _fileResponseDtoCreator.CreateAsync(file));
                }

                return new InventoryItemDto()
                {
                    InventoryListItem = inventoryListItem,
                    Files = files
                };
            }
        }

        var result = new InventoryItemDto
        {
            InventoryListItem = inventoryListItem,
            Files = await source.Files.SelectAsync(f => _fileResponseDtoCreator.CreateAsync(f))
        };
        
        return result;
    }
}
