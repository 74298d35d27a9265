/*
 * Starts unpacking a document. It creates a transaction for the document through MediatR, marks
 * the document as Unpacking, sets the new transaction id on the incoming document DTO, and asks
 * the process service to create a process for it. The order matters because the process is created
 * from request.Document, which must already carry the transaction id. If process creation throws,
 * the document is moved to Failure with the exception message as its system note. The exception is
 * then rethrown, so the caller still sees the failure.
 */
using Microsoft.Extensions.Logging;
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Connectors.Enterprise.Services.Process;
using Brateria.Dossiers.Contracts.V1.Document.Enums;

namespace Brateria.Dossiers.V1.Document.Features.UnpackDocument;

public class UnpackDocumentCommandHandler : IRequestHandler<UnpackDocumentCommand, UnpackDocumentResponseDto>
{
    private readonly IProcessService _processService;
    private readonly ISender _sender;

    public UnpackDocumentCommandHandler(IProcessService processService, ISender sender)
    {
        _processService = processService;
        _sender = sender;
    }

    public async Task<UnpackDocumentResponseDto> Handle(UnpackDocumentCommand request,
        CancellationToken cancellationToken)
    {
        if (request.Document is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Document));
        }

        var command = new CreateTransactionCommand
        {
            Document = new()
            {
                DocumentId = request.Document.DocumentId,
                DossierId = request.Document.DossierId
            }
        };

        var transactionResponseDto = await _sender.Send(command, cancellationToken);

        var updateDocumentStateCommand = new UpdateDocumentStateCommand
        {
            Document = new()
            {
                DocumentId = request.Document.DocumentId,
                State = DocumentState.Unpacking
            }
        };
        await _sender.Send(updateDocumentStateCommand, cancellationToken);

        request.Document.TransactionId = transactionResponseDto.TransactionId;

        try
        {
            await _processService.CreateProcess(request.Document);
        }
        catch (Exception e)
        {
            updateDocumentStateCommand = new UpdateDocumentStateCommand
            {
                Document = new()
                {
                    DocumentId = request.Document.DocumentId,
                    State = DocumentState.Failure,
                    SystemNote = e.Message
                }
            };

            await _sender.Send(updateDocumentStateCommand, cancellationToken);
            // A bare throw rather than throw e keeps the original stack trace after the Failure
            // state has been sent.
            throw;
        }

        // The response carries no data; success is shown only by returning without an exception.
        return new UnpackDocumentResponseDto();
    }
}
