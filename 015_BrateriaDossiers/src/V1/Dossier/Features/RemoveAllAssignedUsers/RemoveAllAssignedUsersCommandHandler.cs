/*
 * Clears every user assignment of one dossier. The dossier id from the command is passed straight
 * to the user repository.
 */
namespace Brateria.Dossiers.V1.Dossier.Features.RemoveAllAssignedUsers;

using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Domain.Abstractions;

/// <summary>
/// Handler for RemoveAllAssignedUsersCommand.
/// </summary>
public class RemoveAllAssignedUsersCommandHandler : IRequestHandler<RemoveAllAssignedUsersCommand>
{
    private readonly IUserRepository _userRepository;

    /// <summary>
    /// Initialize <see cref="RemoveAllAssignedUsersCommandHandler"/>.
    /// </summary>
    public RemoveAllAssignedUsersCommandHandler(IUserRepository userRepository)
    {
        _userRepository = userRepository;
    }

    /// <inheritdoc/>
    public async Task Handle(RemoveAllAssignedUsersCommand request, CancellationToken cancellationToken)
    {
        // There are no null or existence checks here, so the repository gets whatever DossierId
        // the command carries.
        await _userRepository.RemoveAllAssignedUsers(request.DossierId);
    }
}
