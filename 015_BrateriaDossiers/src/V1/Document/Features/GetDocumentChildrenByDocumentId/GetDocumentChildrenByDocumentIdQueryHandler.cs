/*
 * Lists the direct children of a document, taken from the repository by parent id, and returns
 * only each child's id.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Query;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Document.Features.GetDocumentChildrenByDocumentId;

internal sealed class GetDocumentChildrenByDocumentIdQueryHandler(IDocumentRepository documentRepository)
    : IRequestHandler<GetDocumentChildrenByDocumentIdQuery, IEnumerable<GetDocumentChildrenByIdResponseDto>>
{
    private readonly IDocumentRepository _documentRepository = documentRepository;

    public async Task<IEnumerable<GetDocumentChildrenByIdResponseDto>> Handle(GetDocumentChildrenByDocumentIdQuery request, CancellationToken cancellationToken)
    {
        var childDocuments = await _documentRepository.GetAllDocumentsFromParentId(request.DocumentId);

        // Select is deferred, so the mapping runs when the caller enumerates the result, and each
        // element carries only the child entity's Id.
        return childDocuments.Select(
            x => new GetDocumentChildrenByIdResponseDto
                {
                    DocumentId = x.Id
                });
    }
}
