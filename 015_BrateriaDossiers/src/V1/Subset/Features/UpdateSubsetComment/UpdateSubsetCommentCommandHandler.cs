/*
 * Checks that a subset payload with an id was sent, passes the new comment to the repository for
 * that subset, and logs the id.
 */
namespace Brateria.Dossiers.V1.Subset.Features.UpdateSubsetComment;

using Common.Crosscutting.Exceptions;
using Contracts.V1.Subset.Command;
using Domain.Abstractions;
using MediatR;
using Microsoft.Extensions.Logging;

/// <summary>
/// Replaces a subset's comment; the repository stores a blank comment as none.
/// </summary>
internal sealed class UpdateSubsetCommentCommandHandler : IRequestHandler<UpdateSubsetCommentCommand>
{
    private readonly ISubsetRepository _subsetRepository;
    private readonly ILogger<UpdateSubsetCommentCommandHandler> _logger;

    public UpdateSubsetCommentCommandHandler(ISubsetRepository subsetRepository, ILogger<UpdateSubsetCommentCommandHandler> logger)
    {
        _subsetRepository = subsetRepository;
        _logger = logger;
    }

    public async Task Handle(UpdateSubsetCommentCommand request, CancellationToken cancellationToken)
    {
        // The payload is checked first because the id check reads its member.
        if (request.Subset is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Subset));
        }

        if (!request.Subset.SubsetId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Subset.SubsetId));
        }

        // The ! only silences the nullable warning. A null Comment is passed on as null, and no
        // check on it is made here.
        await _subsetRepository.UpdateSubsetCommentAsync(request.Subset.SubsetId.Value, request.Subset.Comment!);

        // The log holds only the subset id, not the comment text.
        _logger.LogInformation("Comment of subset {SubsetId} updated", request.Subset.SubsetId);
    }
}
