/*
 * Checks that a mark-removed command carries its payload, document ids and dossier id. It then
 * hands those values, together with the refusal ground, comment and detach-children flag, to
 * IMarkDocumentRemovedService. The response DTO is created empty once the service call completes.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Abstractions;

namespace Brateria.Dossiers.V1.Document.Features.MarkDocumentsRemoved;

public class MarkDocumentsRemovedCommandHandler : IRequestHandler<MarkDocumentsRemovedCommand, MarkDocumentsRemovedResponseDto>
{
    private readonly IMarkDocumentRemovedService _markDocumentRemovedService;
    
    
    public MarkDocumentsRemovedCommandHandler(IMarkDocumentRemovedService markDocumentRemovedService)
    {
        _markDocumentRemovedService = markDocumentRemovedService;
    }

    public async Task<MarkDocumentsRemovedResponseDto> Handle(MarkDocumentsRemovedCommand request, CancellationToken cancellationToken)
    {
        // The checks run outermost first, so that the nested DocumentIds and DossierId can be read
        // without a null dereference.
        if (request.Documents == null) 
            throw new RequiredPropertyIsNullException(nameof(request.Documents));
        
        if (request.Documents.DocumentIds == null)
            throw new RequiredPropertyIsNullException(nameof(request.Documents.DocumentIds));

        if (request.Documents.DossierId == null)
            throw new RequiredPropertyIsNullException(nameof(request.Documents.DossierId));
	    
        // The ids are copied into a list for the service. RefusalGround, Comment and
        // DetachChildren are not validated and are passed on as received.
        await _markDocumentRemovedService.MarkRemoved(request.Documents.DocumentIds.ToList(), request.Documents.DossierId.Value, request.Documents.RefusalGround, request.Documents.Comment,request.Documents.DetachChildren);
        return new MarkDocumentsRemovedResponseDto();
    }
}
