/*
 * Answers the root-documents query by loading the root documents of the requested dossier from the
 * repository and turning each one into a response object through the injected document creator.
 */
using MediatR;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Query;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Document.Features.GetAllRootDocuments;

public class GetAllRootDocumentsQueryHandler(IDocumentRepository documentRepository, ICreator<Domain.Entities.Document, GetDocumentResponseDto> documentCreator)
	: IRequestHandler<GetAllRootDocumentsQuery, IEnumerable<GetDocumentResponseDto>>
{
	private readonly IDocumentRepository _documentRepository = documentRepository;
	private readonly ICreator<Domain.Entities.Document, GetDocumentResponseDto> _documentCreator = documentCreator;

	public async Task<IEnumerable<GetDocumentResponseDto>> Handle(GetAllRootDocumentsQuery request, CancellationToken cancellationToken)
	{
		var rootDocuments = await _documentRepository.GetAllRootDocuments(request.DossierId);
		// Each conversion is awaited through SelectAsync, so the caller receives finished response
		// objects rather than pending tasks.
		return await rootDocuments.SelectAsync(_documentCreator.CreateAsync);
	}
}
