/*
 * Returns the documents that the repository reports as duplicates of one document within a
 * dossier. Both the document id and the dossier id must be set, and the document must exist and
 * carry a hash; otherwise a RequiredPropertyIsNullException is thrown. The duplicates are then
 * mapped one by one to response DTOs and wrapped in the response.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Query;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.Document.Features.GetDuplicateDocuments
{
    public class GetDuplicateDocumentsQueryHandler
        : IRequestHandler<GetDuplicateDocumentsQuery, GetDuplicateDocumentsResponseDto>
    {
        private readonly IDocumentRepository _documentRepository;
        
        private readonly ICreator<Domain.Entities.Document, GetDocumentResponseDto> _documentCreator;


        public GetDuplicateDocumentsQueryHandler(
            IDocumentRepository documentRepository,
            ICreator<Domain.Entities.Document, GetDocumentResponseDto> documentCreator)
        {
            _documentRepository = documentRepository;
            _documentCreator = documentCreator;

        }

        public async Task<GetDuplicateDocumentsResponseDto> Handle(GetDuplicateDocumentsQuery request,
            CancellationToken cancellationToken)
        {
            if (request.DocumentId == null)
            {
                throw new RequiredPropertyIsNullException(nameof(request));
            }

            if (request.DossierId == null)
            {
                throw new RequiredPropertyIsNullException(nameof(request));
            }

            // Only the document id is used to load the document; the dossier id is not checked
            // against it here.
            Domain.Entities.Document? document =
                await _documentRepository.GetDocumentByIdAsync((Guid)request.DocumentId);

            if (document == null)
            {
                throw new RequiredPropertyIsNullException(nameof(document));
            }

            // A document without a hash is rejected before the duplicate search runs.
            if (document.DocumentHash == null)
            {
                throw new RequiredPropertyIsNullException(nameof(document.DocumentHash));
            }

            // The repository result is awaited first and then mapped, so the outer await covers
            // the mapping of each document. The nullable ids are cast directly, which is valid
            // only because both were checked above.
            IEnumerable<GetDocumentResponseDto> items = await (
                    await _documentRepository.GetDuplicateDocumentsAsync(document.Id, (int)request.DossierId))
                .SelectAsync(d => _documentCreator.CreateAsync(d));

            return new GetDuplicateDocumentsResponseDto()
            {
                Documents = items
            };
        }
    }
}
