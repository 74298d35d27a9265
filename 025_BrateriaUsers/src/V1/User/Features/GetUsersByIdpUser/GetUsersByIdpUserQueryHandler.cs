using MediatR;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.Contracts.V1.User.Query;
using Brateria.Users.Providers;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.User.Features.GetUsersByIdpUser;

/// <summary>
/// Returns the active user accounts (one per virtual tenant) of the signed-in login, sorted by
/// tenant name.
/// </summary>
internal sealed class GetUsersByIdpUserQueryHandler : IRequestHandler<GetUsersByIdpUserQuery, GetUsersByIdpUserResponseDto>
{
    private readonly ISignedInUserProvider _signedInUserProvider;
    private readonly IUserRepository _repository;
    private readonly ICreator<DbModel.User, UserResponseDto> _userCreator;

    public GetUsersByIdpUserQueryHandler(ISignedInUserProvider signedInUserProvider, IUserRepository repository, ICreator<DbModel.User, UserResponseDto> userCreator)
    {
        _signedInUserProvider = signedInUserProvider;
        _repository = repository;
        _userCreator = userCreator;
    }

    public async Task<GetUsersByIdpUserResponseDto> Handle(GetUsersByIdpUserQuery request, CancellationToken cancellationToken)
    {
        var signedInUser = _signedInUserProvider.GetSignedInUser();

        // The repository first loads the login with its accounts, so each account comes back with
        // its IdPUser and its virtual tenant.
        var users = await _repository.GetUsersWithVirtualTenantsByIdpUserId(signedInUser.TenantId, signedInUser.UserUniqueIdentifier);

        return new GetUsersByIdpUserResponseDto
        {
            Users = await users.SelectAsync(_userCreator.CreateAsync)
        };
    }
}
