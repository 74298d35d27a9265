/*
 * Loads every IdPUser row through the repository and maps each one to IdPUserResponseDto with the
 * injected creator, awaiting the asynchronous mapping through the SelectAsync extension.
 */
using MediatR;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.Contracts.V1.User.Query;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.User.Features.GetAllUsers;

/// <summary>
/// Returns the login accounts of every identity-provider tenant, sorted by user name.
/// </summary>
internal sealed class GetAllUsersQueryHandler : IRequestHandler<GetAllUsersQuery, IEnumerable<IdPUserResponseDto>>
{
    private readonly IUserRepository _repository;
    /// <summary>
    /// Passed to SelectAsync as a method group, called once per loaded row.
    /// </summary>
    private readonly ICreator<DbModel.IdPUser, IdPUserResponseDto> _idpUserCreator;

    public GetAllUsersQueryHandler(IUserRepository repository, ICreator<DbModel.IdPUser, IdPUserResponseDto> idpUserCreator)
    {
        _repository = repository;
        _idpUserCreator = idpUserCreator;
    }

    public async Task<IEnumerable<IdPUserResponseDto>> Handle(GetAllUsersQuery request, CancellationToken cancellationToken)
    {
        // The query carries no parameters, so the request argument is not read.
        var users = await _repository.GetAllIdPUsers();

        return await users.SelectAsync(_idpUserCreator.CreateAsync);
    }
}
