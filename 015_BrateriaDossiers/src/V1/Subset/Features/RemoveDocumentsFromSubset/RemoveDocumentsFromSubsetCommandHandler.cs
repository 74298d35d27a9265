/*
 * Checks that the subset payload, its subset id and its document id list are present, has the
 * repository remove those documents from the subset, and logs the count. The documents stay in the
 * dossier.
 */
namespace Brateria.Dossiers.V1.Subset.Features.RemoveDocumentsFromSubset;

using Common.Crosscutting.Exceptions;
using Contracts.V1.Subset.Command;
using Domain.Abstractions;
using MediatR;
using Microsoft.Extensions.Logging;

/// <summary>
/// Unlinks documents from a subset; the documents themselves stay in the dossier.
/// </summary>
internal sealed class RemoveDocumentsFromSubsetCommandHandler : IRequestHandler<RemoveDocumentsFromSubsetCommand>
{
    private readonly ISubsetRepository _subsetRepository;
    private readonly ILogger<RemoveDocumentsFromSubsetCommandHandler> _logger;

    public RemoveDocumentsFromSubsetCommandHandler(ISubsetRepository subsetRepository, ILogger<RemoveDocumentsFromSubsetCommandHandler> logger)
    {
        _subsetRepository = subsetRepository;
        _logger = logger;
    }

    public async Task Handle(RemoveDocumentsFromSubsetCommand request, CancellationToken cancellationToken)
    {
        // The payload is checked first because the two checks after it read its members.
        if (request.Subset is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Subset));
        }

        if (!request.Subset.SubsetId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Subset.SubsetId));
        }

        // A null list is rejected, but an empty list passes and is still sent to the repository.
        if (request.Subset.DocumentIds is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Subset.DocumentIds));
        }

        // Only the subset id and the document ids are passed. Any dossier check is up to the
        // repository.
        await _subsetRepository.RemoveDocumentsFromSubsetAsync(request.Subset.SubsetId.Value, request.Subset.DocumentIds);

        // The count is of ids sent, not of rows actually removed.
        _logger.LogInformation("{Count} document(s) removed from subset {SubsetId}", request.Subset.DocumentIds.Count, request.Subset.SubsetId);
    }
}
