/*
 * Builds the email response DTO from an Email entity and adds data from the email's document: its
 * mapped state, removal flags, file name, subset names and whether it has children within the
 * dossier.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Document.Enums;
using Brateria.Dossiers.Contracts.V1.Emails.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.Emails.Creators;

[ScopedLifetime]
internal sealed class EmailCreator(
    IDocumentRepository documentRepository,
    ICreator<Domain.Enums.DocumentState, Contracts.V1.Document.Enums.DocumentState> documentStateCreator)
    : ICreator<Email, GetEmailResponseDto>
{
    private readonly ICreator<Domain.Enums.DocumentState, Contracts.V1.Document.Enums.DocumentState> _documentStateCreator = documentStateCreator;

    public IDocumentRepository _documentRepository { get; set; } = documentRepository;

    public async ValueTask<GetEmailResponseDto> CreateAsync(Email source)
    {
        var document = await _documentRepository.GetDocumentByIdAsync(source.DocumentId);
        var hasChildren = await _documentRepository.HasChild(source.DocumentId, source.DossierId);

        // The child check has already run by this point; a missing document then throws
        // RequiredPropertyIsNullException instead of returning a DTO.
        if (document == null)
        {
            throw new RequiredPropertyIsNullException(nameof(document));
        }

        return new GetEmailResponseDto
        {
            DocumentId = source.DocumentId,
            HasResponse = source.HasResponse,
            InReplyTo = source.InReplyTo,
            MessageId = source.MessageId,
            Subject = source.Subject,
            ThreadIndex = source.ThreadIndex,
            TimeStamp = source.TimeStamp,
            To = source.To?.Split("|").ToList(),
            CC = source.CC?.Split("|").ToList(),
            From = source.From,
            State = await _documentStateCreator.CreateAsync(document.State),
            IsRemoved = document.IsRemoved,
            HasChildren = hasChildren,
            DocumentIdNumber = document.DocumentId,
            IsRemovedWithDeduplication = document.IsRemovedWithDeduplication ?? false,
            FileName = string.Concat(document.FileName, document.OriginalFileExtension),
            SubsetNames = document?.Subsets.Select(x => x.Name).ToArray()
        };
    }
}
