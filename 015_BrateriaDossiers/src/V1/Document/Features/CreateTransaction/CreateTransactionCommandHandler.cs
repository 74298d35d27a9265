/*
 * Creates a transaction for one document in a dossier. It requires the request's document,
 * document id and dossier id, passes the two ids to the repository and returns the transaction id
 * it gets back in a response DTO.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Document.Features.CreateTransaction
{
    public class CreateTransactionCommandHandler
        : IRequestHandler<CreateTransactionCommand, CreateTransactionResponseDto>
    {
        private readonly IDocumentRepository _documentRepository;

        public CreateTransactionCommandHandler(IDocumentRepository documentRepository)
        {
            _documentRepository = documentRepository;
        }

        public async Task<CreateTransactionResponseDto> Handle(CreateTransactionCommand request, CancellationToken cancellationToken)
        {
            // Each check throws RequiredPropertyIsNullException naming the missing member, before
            // the repository is called.
            if (request.Document is null)
                throw new RequiredPropertyIsNullException(nameof(request.Document));
            if (request.Document.DocumentId is null)
                throw new RequiredPropertyIsNullException(nameof(request.Document.DocumentId));
            if (request.Document.DossierId is null)
                throw new RequiredPropertyIsNullException(nameof(request.Document.DossierId));

            // The repository takes the document id first and the dossier id second.
            var transactionId = await _documentRepository.CreateTransaction(request.Document.DocumentId.Value, request.Document.DossierId.Value);

            return new CreateTransactionResponseDto
            {
                TransactionId = transactionId
            };
        }
    }
}
