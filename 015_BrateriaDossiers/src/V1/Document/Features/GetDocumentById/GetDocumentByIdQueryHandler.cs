/*
 * Looks up one document by id and converts it into the response object through the document
 * creator.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Query;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Document.Features.GetDocumentById;

internal sealed class GetDocumentByIdQueryHandler(
	IDocumentRepository documentRepository,
	ICreator<Domain.Entities.Document, GetDocumentResponseDto> documentCreator)
	: IRequestHandler<GetDocumentByIdQuery, GetDocumentResponseDto?>
{
	private readonly IDocumentRepository _documentRepository = documentRepository;
	private readonly ICreator<Domain.Entities.Document, GetDocumentResponseDto> _documentCreator = documentCreator;

	public async Task<GetDocumentResponseDto?> Handle(GetDocumentByIdQuery request, CancellationToken cancellationToken)
	{
		// A missing id is a caller error and throws, unlike a missing document, which is answered
		// with null below.
		if (request.DocumentId == null)
		{
			throw new RequiredPropertyIsNullException(nameof(request.DocumentId));
		}

		var document = await _documentRepository.GetDocumentByIdAsync(request.DocumentId.Value);

		// A document that is not found reaches the caller as a null response instead of an
		// exception, so callers must test for null.
		if (document == null)
		{
			return null;
		}

		return await _documentCreator.CreateAsync(document);
	}
}
