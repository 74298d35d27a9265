/*
 * Replaces a subset's tags for a MediatR command. Handle checks the payload, its id and its tag
 * list for null in that order, and throws RequiredPropertyIsNullException for the first that is
 * missing. It then hands the id and the list to the repository and logs only the id.
 */
namespace Brateria.Dossiers.V1.Subset.Features.UpdateSubsetTags;

using Common.Crosscutting.Exceptions;
using Contracts.V1.Subset.Command;
using Domain.Abstractions;
using MediatR;
using Microsoft.Extensions.Logging;

/// <summary>
/// Replaces the whole tag list of a subset with the one sent.
/// </summary>
internal sealed class UpdateSubsetTagsCommandHandler : IRequestHandler<UpdateSubsetTagsCommand>
{
    private readonly ISubsetRepository _subsetRepository;
    private readonly ILogger<UpdateSubsetTagsCommandHandler> _logger;

    public UpdateSubsetTagsCommandHandler(ISubsetRepository subsetRepository, ILogger<UpdateSubsetTagsCommandHandler> logger)
    {
        _subsetRepository = subsetRepository;
        _logger = logger;
    }

    public async Task Handle(UpdateSubsetTagsCommand request, CancellationToken cancellationToken)
    {
        if (request.Subset is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Subset));
        }

        if (!request.Subset.SubsetId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Subset.SubsetId));
        }

        // A null list is rejected, but an empty list passes and is handed to the repository as the
        // new tag list.
        if (request.Subset.Tags is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Subset.Tags));
        }

        // The same list instance is passed on, so any mutation by the repository is visible on the
        // request object.
        await _subsetRepository.UpdateSubsetTagsAsync(request.Subset.SubsetId.Value, request.Subset.Tags);

        _logger.LogInformation("Tags of subset {SubsetId} updated", request.Subset.SubsetId);
    }
}
