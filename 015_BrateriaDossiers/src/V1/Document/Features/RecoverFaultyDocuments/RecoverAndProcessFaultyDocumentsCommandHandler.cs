/*
 * Checks that the command carries request data, document ids and a dossier id. It then passes the
 * ids to the document validation service and returns that service's response unchanged.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.V1.Document.Features.RecoverFaultyDocuments;

/// <summary>
/// Sends the faulty documents for re-processing through the validation service; the documents in
/// error that the re-process accepts are recovered there, and its result is returned.
/// </summary>
internal sealed class RecoverAndProcessFaultyDocumentsCommandHandler(
    IDocumentValidationService documentValidationService)
    : IRequestHandler<RecoverAndProcessFaultyDocumentsCommand, ValidateDocumentsResponseDto>
{
    public async Task<ValidateDocumentsResponseDto> Handle(RecoverAndProcessFaultyDocumentsCommand request,
        CancellationToken cancellationToken)
    {
        // Each missing value throws RequiredPropertyIsNullException with its own name before any
        // service call, so an incomplete request never reaches the validation service.
        if (request.RequestData is null)
            throw new RequiredPropertyIsNullException(nameof(request.RequestData));

        if (request.RequestData.DocumentIds is null)
            throw new RequiredPropertyIsNullException(nameof(request.RequestData.DocumentIds));

        if (request.RequestData.DossierId is null)
            throw new RequiredPropertyIsNullException(nameof(request.RequestData.DossierId));

        // Only the dossier id and the document ids are copied into the validation request, and the
        // cancellation token is passed along with it.
        return await documentValidationService.ValidateAsync(new ValidateDocumentsRequestDto
        {
            DossierId = request.RequestData.DossierId.Value,
            DocumentIds = request.RequestData.DocumentIds
        }, cancellationToken);
    }
}
