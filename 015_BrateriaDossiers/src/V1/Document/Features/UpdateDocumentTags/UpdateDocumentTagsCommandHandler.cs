/*
 * Handles the command that replaces a document's tags. It rejects the request if the document, its
 * id or its tag collection is null. It then reads the document, writes the new tags through the
 * repository and logs the change with the dossier id.
 */
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Command;

using Brateria.Common.Crosscutting.Exceptions;
using Microsoft.Extensions.Logging;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Document.Features.UpdateDocumentTags;

internal sealed class UpdateDocumentTagsCommandHandler : IRequestHandler<UpdateDocumentTagsCommand>
{
    private readonly IDocumentRepository _documentRepository;
    private readonly ILogger<UpdateDocumentTagsCommandHandler> _logger;
    

    public UpdateDocumentTagsCommandHandler(IDocumentRepository documentRepository, ILogger<UpdateDocumentTagsCommandHandler> logger)
    {
        this._documentRepository = documentRepository;
        this._logger = logger;
    }

    public async Task Handle(
        UpdateDocumentTagsCommand request,
        CancellationToken cancellationToken)
    {
        // These checks run in this order, so a request missing several fields reports only the
        // first null one. An empty tag collection passes.
        if (request.Document is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Document));
        }

        if (request.Document.DocumentId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Document.DocumentId));
        }

        if (request.Document.Tags is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Document.Tags));
        }

        // The document is read before the update only so the log line can carry its dossier id and
        // document id.
        var document = await this._documentRepository.GetDocumentByIdAsync(request.Document.DocumentId.Value);
        await this._documentRepository.UpdateDocumentTagsAsync(request.Document.DocumentId.Value, request.Document.Tags);

        _logger.LogInformation("[DossierId={DossierId}]Succesfully updated document tags for document id: {DocumentId}.", document.DossierId, document.DocumentId);
    }
}
