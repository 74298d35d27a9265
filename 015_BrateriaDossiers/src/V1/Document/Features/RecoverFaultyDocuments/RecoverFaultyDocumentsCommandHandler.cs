/*
 * Checks that the request data, its document ids and its dossier id are present, loads those
 * documents with their files, passes them to the recovery service and logs how many recoveries
 * succeeded against how many were asked for.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Document.Features.RecoverFaultyDocuments;

/// <summary>
/// Loads the requested documents of the dossier with their files and hands them to the recovery
/// service, which resets their error or processing state and restarts unpacking or anonymization.
/// </summary>
internal sealed class RecoverFaultyDocumentsCommandHandler(
    IDocumentRepository documentRepository,
    IRecoverFaultyDocumentsService recoverFaultyDocumentsService,
    ILogger<RecoverFaultyDocumentsCommandHandler> logger) : IRequestHandler<RecoverFaultyDocumentsCommand>
{
    public async Task Handle(RecoverFaultyDocumentsCommand request, CancellationToken cancellationToken)
    {
        // RequestData is checked first because the two checks after it read its members.
        if (request.RequestData is null)
            throw new RequiredPropertyIsNullException(nameof(request.RequestData));

        if (request.RequestData.DocumentIds is null)
            throw new RequiredPropertyIsNullException(nameof(request.RequestData.DocumentIds));

        if (request.RequestData.DossierId is null)
            throw new RequiredPropertyIsNullException(nameof(request.RequestData.DossierId));

        // The dossier id goes to the repository with the ids, so documents are looked up within
        // that dossier.
        var documents = await documentRepository.GetDocumentsByIdsIncludingFiles(
            request.RequestData.DocumentIds, request.RequestData.DossierId.Value);

        var result = await recoverFaultyDocumentsService.RecoverAsync(documents, cancellationToken);

        // The second number is the requested id count, not the loaded count. For example, 5 ids of
        // which 4 load and all 4 succeed log "4 of 5".
        logger.LogInformation("[DossierId={DossierId}] Recovered {Recovered} of {Requested} faulty documents.",
            request.RequestData.DossierId, result.Documents.Count(d => d.Succeeded), request.RequestData.DocumentIds.Count);
    }
}
