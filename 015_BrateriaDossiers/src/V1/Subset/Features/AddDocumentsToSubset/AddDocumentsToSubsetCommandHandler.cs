/*
 * Checks that the subset payload, its subset id and its document id list are present, has the
 * repository link the listed documents to the subset, and logs the count. An empty list passes the
 * checks and is still sent to the repository.
 */
namespace Brateria.Dossiers.V1.Subset.Features.AddDocumentsToSubset;

using Common.Crosscutting.Exceptions;
using Contracts.V1.Subset.Command;
using Domain.Abstractions;
using MediatR;
using Microsoft.Extensions.Logging;

/// <summary>
/// Links documents of the subset's dossier to the subset; the repository skips those already in it.
/// </summary>
internal sealed class AddDocumentsToSubsetCommandHandler : IRequestHandler<AddDocumentsToSubsetCommand>
{
    private readonly ISubsetRepository _subsetRepository;
    private readonly ILogger<AddDocumentsToSubsetCommandHandler> _logger;

    public AddDocumentsToSubsetCommandHandler(ISubsetRepository subsetRepository, ILogger<AddDocumentsToSubsetCommandHandler> logger)
    {
        _subsetRepository = subsetRepository;
        _logger = logger;
    }

    public async Task Handle(AddDocumentsToSubsetCommand request, CancellationToken cancellationToken)
    {
        // The payload is checked first because the later checks read its members.
        if (request.Subset is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Subset));
        }

        if (!request.Subset.SubsetId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Subset.SubsetId));
        }

        if (request.Subset.DocumentIds is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Subset.DocumentIds));
        }

        // SubsetId is known to have a value here because of the check above.
        await _subsetRepository.AddDocumentsToSubsetAsync(request.Subset.SubsetId.Value, request.Subset.DocumentIds);

        // The count is of ids sent, not of links created, so documents already in the subset are
        // counted too.
        _logger.LogInformation("{Count} document(s) added to subset {SubsetId}", request.Subset.DocumentIds.Count, request.Subset.SubsetId);
    }
}
