/*
 * Returns the tags used by the documents of one dossier, as reported by the repository, wrapped in
 * a response DTO. A missing dossier id raises RequiredPropertyIsNullException before the
 * repository is called.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Query;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Document.Features.GetUsedDocumentTagsByDossierId;

internal sealed class GetUsedDocumentTagsByDossierIdQueryHandler : IRequestHandler<GetUsedDocumentTagsByDossierIdQuery, GetTagsResponseDto>
{
    private readonly IDocumentRepository _documentRepository;
    
    public GetUsedDocumentTagsByDossierIdQueryHandler(
        IDocumentRepository documentRepository)
    {
        _documentRepository = documentRepository;
    }

    public async Task<GetTagsResponseDto> Handle(GetUsedDocumentTagsByDossierIdQuery request, CancellationToken cancellationToken)
    {
        if (request.DossierId == null)
            throw new RequiredPropertyIsNullException(nameof(request.DossierId));
        
        // The repository result is passed through unchanged, with no mapping or filtering.
        var tags = await _documentRepository.GetUsedDocumentTagsByDossierIdAsync(request.DossierId.Value);
        
        return new GetTagsResponseDto { Tags = tags };
    }
}
