/*
 * Stores a new hash for a document. The request must carry the document, document id, dossier id,
 * virtual tenant id and hash, and the handler throws RequiredPropertyIsNullException at the first
 * one missing. The repository receives the document id, the hash and the dossier id. A debug log
 * records the document and dossier ids, and an empty response DTO is returned.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Document.Features.UpdateDocumentHash;

internal sealed class UpdateDocumentHashCommandHandler : IRequestHandler<UpdateDocumentHashCommand,
    UpdateDocumentHashResponseDto>
{
    private readonly IDocumentRepository _documentRepository;
    private readonly IDossierRepository _dossierRepository;
    private readonly ILogger<UpdateDocumentHashCommandHandler> _logger;

    public UpdateDocumentHashCommandHandler(IDocumentRepository documentRepository, IDossierRepository dossierRepository,
        ILogger<UpdateDocumentHashCommandHandler> logger)
    {
        _documentRepository = documentRepository;
        _dossierRepository = dossierRepository;
        _logger = logger;
    }

    public async Task<UpdateDocumentHashResponseDto> Handle(UpdateDocumentHashCommand request,
        CancellationToken cancellationToken)
    {
        if (request.Document is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Document.DocumentId));
        }

        if (request.Document.DocumentId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Document.DocumentId));
        }

        if (request.Document.DossierId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Document.DossierId));
        }

        if (request.Document.VirtualTenantId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Document.VirtualTenantId));
        }

        if (request.Document.DocumentHash is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Document.DocumentHash));
        }

        // DocumentId and DossierId are read through .Value, which is reached only once the null
        // checks above have passed.
        await _documentRepository.UpdateDocumentHash(request.Document.DocumentId.Value,
            request.Document.DocumentHash, request.Document.DossierId.Value);

        _logger.LogDebug(
            "UpdateDocumentHashCommand completed successfully for document id: {DocumentId} in dossier: {DossierId}",
            request.Document.DocumentId, request.Document.DossierId);

        // The response carries no fields; success is shown only by returning without an exception.
        return new UpdateDocumentHashResponseDto();
    }
}
