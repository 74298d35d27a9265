/*
 * Handles the validate-documents command by rejecting a null document collection. Otherwise it
 * passes the collection and cancellation token to the validation service and returns that
 * service's response unchanged.
 */
using MediatR;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Common.Crosscutting.Exceptions;

namespace Brateria.Dossiers.V1.Document.Features.ValidateDocument;

internal sealed class ValidateDocumentsCommandHandler
    : IRequestHandler<ValidateDocumentsCommand, ValidateDocumentsResponseDto>
{
    private readonly IDocumentValidationService _validateService;

    public ValidateDocumentsCommandHandler(
        IDocumentValidationService validateService)
    {
        _validateService = validateService;
    }

    public async Task<ValidateDocumentsResponseDto> Handle(
        ValidateDocumentsCommand request,
        CancellationToken cancellationToken)
    {
        // Only null is rejected here, not an empty collection; when it throws, the service is
        // never called.
        if (request.Documents is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Documents));
        }

        // Any exception from the validation service propagates to the caller as is.
        var response = await _validateService.ValidateAsync(
            request.Documents,
            cancellationToken);
#pragma warning disable CS0612 // Type or member is obsolete
        return response;
#pragma warning restore CS0612 // Type or member is obsolete
    }
}
