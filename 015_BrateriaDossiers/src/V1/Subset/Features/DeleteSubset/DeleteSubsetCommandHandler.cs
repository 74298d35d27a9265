/*
 * Checks that a subset payload with an id was sent, has the repository delete that subset, logs
 * the id and returns an empty response. Nothing is checked about whether the subset exists before
 * the delete call.
 */
namespace Brateria.Dossiers.V1.Subset.Features.DeleteSubset;

using Common.Crosscutting.Exceptions;
using Contracts.V1.Subset.Command;
using Contracts.V1.Subset.Dto;
using Domain.Abstractions;
using MediatR;
using Microsoft.Extensions.Logging;

/// <summary>
/// Deletes a subset and its document links; the documents stay in the dossier.
/// </summary>
internal sealed class DeleteSubsetCommandHandler : IRequestHandler<DeleteSubsetCommand, DeleteSubsetResponseDto>
{
    private readonly ISubsetRepository _subsetRepository;
    private readonly ILogger<DeleteSubsetCommandHandler> _logger;

    public DeleteSubsetCommandHandler(ISubsetRepository subsetRepository, ILogger<DeleteSubsetCommandHandler> logger)
    {
        _subsetRepository = subsetRepository;
        _logger = logger;
    }

    public async Task<DeleteSubsetResponseDto> Handle(DeleteSubsetCommand request, CancellationToken cancellationToken)
    {
        // The payload is checked first because the id check reads its member.
        if (request.Subset is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Subset));
        }

        if (!request.Subset.Id.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Subset.Id));
        }

        // The delete is awaited before logging, so the log entry appears only when the repository
        // call did not throw.
        await _subsetRepository.DeleteSubset(request.Subset.Id.Value);

        _logger.LogInformation("Subset {SubsetId} deleted", request.Subset.Id);

        // The empty response carries no data, so success is shown only by the absence of an
        // exception.
        return new DeleteSubsetResponseDto();
    }
}
