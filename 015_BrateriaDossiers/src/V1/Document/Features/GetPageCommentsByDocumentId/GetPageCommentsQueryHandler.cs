/*
 * Returns one page of page comments for a dossier, or for a single document in it when a document
 * id is given. Dossier id, page number and page size are all required. The repository answers with
 * a tuple holding the total count first and the comments second; the comments are mapped to DTOs
 * and a page count is derived from the total.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Query;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.Document.Features.GetPageCommentsByDocumentId
{
    internal sealed class GetPageCommentsQueryHandler
        : IRequestHandler<GetPageCommentsQuery, GetPageCommentsResult>
    {
        private readonly IPageCommentRepository _documentCommentRepository;
        private readonly ICreator<PageComment, GetPageCommentResponseDto> _documentCommentCreator;

        public GetPageCommentsQueryHandler(
            IPageCommentRepository documentCommentRepository,
            ICreator<PageComment, GetPageCommentResponseDto> documentCommentCreator)
        {
            _documentCommentRepository = documentCommentRepository;
            _documentCommentCreator = documentCommentCreator;
        }

        public async Task<GetPageCommentsResult> Handle(GetPageCommentsQuery request,
            CancellationToken cancellationToken)
        {
            if (request.DossierId == null)
                throw new RequiredPropertyIsNullException(nameof(request.DossierId));

            if (request.PageNumber == null)
                throw new RequiredPropertyIsNullException(nameof(request.PageNumber));

            if (request.PageSize == null)
                throw new RequiredPropertyIsNullException(nameof(request.PageSize));

            // Without a DocumentId the comments of the whole dossier are queried; with one, both
            // the document id and the dossier id are passed. Both calls return the total in Item1
            // and the items in Item2, which is the reverse of the document repository's tuple.
            var response = request.DocumentId is null
                ? await _documentCommentRepository.GetDocumentCommentsByDossierId(
                    request.DossierId.Value,
                    request.SortByField,
                    request.PageNumber.Value,
                    request.PageSize.Value)
                : await _documentCommentRepository.GetDocumentCommentsByDocumentId(
                    request.DocumentId.Value,
                    request.DossierId.Value,
                    request.SortByField,
                    request.PageNumber.Value,
                    request.PageSize.Value);

            // Each comment entity is turned into its response DTO through the injected creator.
            var documentComments =
                await response.Item2.SelectAsync(_documentCommentCreator.CreateAsync);
            
            return new GetPageCommentsResult
            {
                DocumentComments = documentComments,
                Total = response.Item1,
                PageAmount = Math.Max(response.Item1 - 1, 0) / request.PageSize.Value,
            };
        }
    }
}
