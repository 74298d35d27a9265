/*
 * Renames one subset for a MediatR command. Handle checks the payload, then its id, then its new
 * name, and throws RequiredPropertyIsNullException naming the first one that is missing. It then
 * passes the id and name to the subset repository and logs the rename, which happens only if the
 * repository call returned without throwing.
 */
namespace Brateria.Dossiers.V1.Subset.Features.UpdateSubsetName;

using Common.Crosscutting.Exceptions;
using Contracts.V1.Subset.Command;
using Domain.Abstractions;
using MediatR;
using Microsoft.Extensions.Logging;

/// <summary>
/// Renames a subset; the validator has already checked the length and the uniqueness within the dossier.
/// </summary>
internal sealed class UpdateSubsetNameCommandHandler : IRequestHandler<UpdateSubsetNameCommand>
{
    private readonly ISubsetRepository _subsetRepository;
    private readonly ILogger<UpdateSubsetNameCommandHandler> _logger;

    public UpdateSubsetNameCommandHandler(ISubsetRepository subsetRepository, ILogger<UpdateSubsetNameCommandHandler> logger)
    {
        _subsetRepository = subsetRepository;
        _logger = logger;
    }

    public async Task Handle(UpdateSubsetNameCommand request, CancellationToken cancellationToken)
    {
        if (request.Subset is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Subset));
        }

        if (!request.Subset.SubsetId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Subset.SubsetId));
        }

        // Only null is rejected here; an empty string gets past this check and reaches the
        // repository.
        if (request.Subset.SubsetName is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Subset.SubsetName));
        }

        // Reading SubsetId.Value cannot throw here because the HasValue check above has already
        // rejected a missing id.
        await _subsetRepository.UpdateSubsetNameAsync(request.Subset.SubsetId.Value, request.Subset.SubsetName);

        _logger.LogInformation("Subset {SubsetId} renamed to {SubsetName}", request.Subset.SubsetId, request.Subset.SubsetName);
    }
}
