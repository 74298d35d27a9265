/*
 * Handles the create-subset command. The injected creator turns the command into a Subset entity,
 * and the repository stores it and returns the new id. The handler then logs the outcome and wraps
 * the id in the response.
 */
namespace Brateria.Dossiers.V1.Subset.Features.CreateSubset;

using Contracts.V1.Subset.Dto;
using Common.Crosscutting.Interfaces;
using Domain.Abstractions;
using Domain.Entities;
using MediatR;
using Microsoft.Extensions.Logging;

internal sealed class CreateSubsetCommandHandler : IRequestHandler<CreateSubsetCommand, CreateSubsetResponseDto>
{
    private readonly ISubsetRepository _subsetRepository;
    private readonly ICreator<CreateSubsetCommand, Subset> _subsetCreator;
    private readonly ILogger<CreateSubsetCommandHandler> _logger;

    public CreateSubsetCommandHandler(
        ISubsetRepository subsetRepository,
        ICreator<CreateSubsetCommand, Subset> subsetCreator,
        ILogger<CreateSubsetCommandHandler> logger)
    {
        _subsetRepository = subsetRepository;
        _subsetCreator = subsetCreator;
        _logger = logger;
    }

    public async Task<CreateSubsetResponseDto> Handle(CreateSubsetCommand request, CancellationToken cancellationToken)
    {
        // Runs first so that a command missing a required value throws before anything is written.
        Subset subset = await _subsetCreator.CreateAsync(request);

        var subsetId = await _subsetRepository.CreateSubsetAsync(subset);

        // Logged only after the repository call returns, so a failed insert leaves no success
        // entry.
        _logger.LogInformation("[DossierId={DossierId}] Successfully created subset {SubsetName} with Id: {SubsetId}", request.DossierId, request.SubsetName, subsetId);

        return new CreateSubsetResponseDto
        {
            SubsetId = subsetId
        };
    }
}
