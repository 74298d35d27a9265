using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Query;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Document.Features.GetDocumentsBySubsetId;

/// <summary>
/// Returns every document of the dossier that belongs to the subset, in hierarchy order.
/// </summary>
public class GetDocumentsBySubsetIdQueryHandler(
    IDocumentRepository documentRepository,
    ICreator<Domain.Entities.Document, GetDocumentResponseDto> documentCreator)
    : IRequestHandler<GetDocumentsBySubsetIdQuery, IEnumerable<GetDocumentResponseDto>>
{
    public async Task<IEnumerable<GetDocumentResponseDto>> Handle(GetDocumentsBySubsetIdQuery request,
        CancellationToken cancellationToken)
    {
        if (request.DossierId is null)
            throw new RequiredPropertyIsNullException(nameof(request.DossierId));

        if (request.SubsetId is null)
            throw new RequiredPropertyIsNullException(nameof(request.SubsetId));

        // No document ids with allDocuments set gives every tree of the dossier, narrowed to the subset.
        var documents = await documentRepository.GetDocumentHierarchyFromDocumentIds(
            [], request.DossierId.Value, true, request.SubsetId.Value);

        return await documents.SelectAsync(documentCreator.CreateAsync);
    }
}
