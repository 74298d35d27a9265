using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Contracts.V1.Document.Command;

namespace Brateria.Dossiers.V1.Document.Features.UpdateDocumentMetadata;

public partial class UpdateDocumentMetadataCommandHandler
{
    /// <summary>
    /// A general update outside the processing stages: applies the file name, comment and tags that
    /// were sent (a null value keeps the stored one, empty tags clear them) and leaves the state as
    /// it is. Removal and restore follow in SyncRemovedState, as for every action type.
    /// </summary>
    private async Task HandleGeneralActionType(UpdateDocumentMetadataCommand request, CancellationToken cancellationToken)
    {
        if (request.DocumentMetadata?.DocumentId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.DocumentMetadata));
        }

        var document = await _documentRepository.GetDocumentByIdAsync(request.DocumentMetadata.DocumentId.Value)
                       ?? throw new RequiredPropertyIsNullException(nameof(Domain.Entities.Document));

        var oldTags = string.Join("|", document.Tags);
        var oldComment = document.Comment;
        var oldFileName = document.FileName;

        _documentService.UpdateDocumentData(
            document,
            request.DocumentMetadata.FileName,
            request.DocumentMetadata.Comment,
            request.DocumentMetadata.DocumentTags,
            null);

        await _documentRepository.UpdateDocumentAsync(document);

        var changes = BuildChanges(new[]
        {
            ("Tags", (object?)oldTags, (object?)string.Join("|", document.Tags)),
            ("Comment", (object?)oldComment, (object?)document.Comment),
            ("FileName", (object?)oldFileName, (object?)document.FileName)
        });

        await PublishMetadataActivity(document, changes);

        _logger.LogInformation("[DossierId={DossierId}] Succesfully applied a general metadata update for document id: {DocumentId}.",
            document.DossierId, document.Id);
    }
}
