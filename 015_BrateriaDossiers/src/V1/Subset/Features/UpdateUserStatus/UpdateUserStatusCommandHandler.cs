/*
 * Sets the user status of one subset for a MediatR command. Handle checks the payload, its id and
 * the status key in that order, and throws RequiredPropertyIsNullException naming the first that
 * is missing. It then passes both unwrapped values to the repository and logs them.
 */
namespace Brateria.Dossiers.V1.Subset.Features.UpdateUserStatus;

using Common.Crosscutting.Exceptions;
using Contracts.V1.Subset.Command;
using Domain.Abstractions;
using MediatR;
using Microsoft.Extensions.Logging;

/// <summary>
/// Sets the user status of a subset.
/// </summary>
internal sealed class UpdateUserStatusCommandHandler : IRequestHandler<UpdateUserStatusCommand>
{
    private readonly ISubsetRepository _subsetRepository;
    private readonly ILogger<UpdateUserStatusCommandHandler> _logger;

    public UpdateUserStatusCommandHandler(ISubsetRepository subsetRepository, ILogger<UpdateUserStatusCommandHandler> logger)
    {
        _subsetRepository = subsetRepository;
        _logger = logger;
    }

    public async Task Handle(UpdateUserStatusCommand request, CancellationToken cancellationToken)
    {
        if (request.Subset is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Subset));
        }

        if (!request.Subset.SubsetId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Subset.SubsetId));
        }

        // The key is a nullable value, so HasValue rather than a null check decides; a key of zero
        // still passes.
        if (!request.Subset.UserStatusKey.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Subset.UserStatusKey));
        }

        await _subsetRepository.UpdateUserStatusAsync(request.Subset.SubsetId.Value, request.Subset.UserStatusKey.Value);

        // The log uses the nullable properties, which hold values at this point because of the
        // checks above.
        _logger.LogInformation("User status of subset {SubsetId} set to {UserStatusKey}", request.Subset.SubsetId, request.Subset.UserStatusKey);
    }
}
