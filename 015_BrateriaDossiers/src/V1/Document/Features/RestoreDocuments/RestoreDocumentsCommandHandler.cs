/*
 * Checks that the documents payload, its ids and its dossier id are present, then has the restore
 * service restore those ids in that dossier.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.V1.Document.Features.RestoreDocuments;

/// <summary>
/// Restores removed documents of one dossier; the restore service records a Restore activity per
/// restored document.
/// </summary>
public class RestoreDocumentsCommandHandler(IDocumentRestoreService documentRestoreService)
    : IRequestHandler<RestoreDocumentsCommand, RestoreDocumentsResponseDto>
{
    public async Task<RestoreDocumentsResponseDto> Handle(RestoreDocumentsCommand request, CancellationToken cancellationToken)
    {
        // The payload is checked first because the next two checks read its members.
        if (request.Documents == null)
            throw new RequiredPropertyIsNullException(nameof(request.Documents));

        if (request.Documents.DocumentIds == null)
            throw new RequiredPropertyIsNullException(nameof(request.Documents.DocumentIds));

        if (request.Documents.DossierId == null)
            throw new RequiredPropertyIsNullException(nameof(request.Documents.DossierId));

        // The ids are copied into a list for the service. The empty response is built only after
        // the restore completes, so a failure surfaces as an exception, not in the response.
        await documentRestoreService.Restore(request.Documents.DocumentIds.ToList(), request.Documents.DossierId.Value);
        return new RestoreDocumentsResponseDto();
    }
}
