/*
 * Checks a revalidation query and passes its document ids and dossier id to the revalidate
 * service, then maps the service result into the response DTO. Each required part of the request
 * is checked in turn. The first one missing stops the handler with RequiredPropertyIsNullException
 * before the service is called.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Query;

namespace Brateria.Dossiers.V1.Document.Features.RevalidateDocument;

internal sealed class RevalidateDocumentQueryHandler : IRequestHandler<ReValidateDocumentsQuery, ReValidateDocumentsResponseDto>
{
    private readonly IRevalidateDocumentService _revalidateDocumentService;

    public RevalidateDocumentQueryHandler(IRevalidateDocumentService revalidateDocumentService)
    {
        _revalidateDocumentService = revalidateDocumentService;
    }

    public async Task<ReValidateDocumentsResponseDto> Handle(ReValidateDocumentsQuery request, CancellationToken cancellationToken)
    {
        if (request.Documents is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Documents));
        }

        if (request.Documents.DocumentIds is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Documents.DocumentIds));
        }

        if (request.Documents.DossierId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Documents.DossierId));
        }

        // DossierId is nullable on the request, so .Value is read only after the null check above.
        // ToList builds a new list from the service's ProcessIds for the response.
        var result = await _revalidateDocumentService.ReValidateAsync(request.Documents.DocumentIds, request.Documents.DossierId.Value, cancellationToken);

        return new ReValidateDocumentsResponseDto
        {
            ProcessIds = result.ProcessIds.ToList(),
            ManualValidationUrl = result.ManualValidationUrl
        };
    }
}
