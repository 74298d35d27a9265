/*
 * Handles the page-comment delete command by checking that the comment, its document id and its
 * own id are present, asking the comment repository to delete it, and answering with an empty
 * response object.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Document.Features.DeletePageComment;

public class DeletePageCommentCommandHandler(IPageCommentRepository documentCommentRepository, ILogger<DeletePageCommentCommandHandler> logger)
	: IRequestHandler<DeletePageCommentCommand, DeletePageCommentResponseDto>
{
	private readonly IPageCommentRepository _documentCommentRepository = documentCommentRepository;
	private readonly ILogger<DeletePageCommentCommandHandler> _logger = logger;

	public async Task<DeletePageCommentResponseDto> Handle(DeletePageCommentCommand request, CancellationToken cancellationToken)
	{
		// The checks run in this order, so a request missing everything reports the comment itself
		// first, then the document id, then the comment id.
		if (request.PageComment == null)
		{
			throw new RequiredPropertyIsNullException(nameof(request.PageComment));
		}

		if (request.PageComment.DocumentId == null)
		{
			throw new RequiredPropertyIsNullException(nameof(request.PageComment.DocumentId));
		}

		if (request.PageComment.Id == null)
		{
			throw new RequiredPropertyIsNullException(nameof(request.PageComment.Id));
		}

		// The comment id is passed first and the document id second, and both are unwrapped only
		// after the checks above.
		await _documentCommentRepository.DeleteDocumentComment(request.PageComment.Id.Value, request.PageComment.DocumentId.Value);

		return new DeletePageCommentResponseDto();
	}
}
