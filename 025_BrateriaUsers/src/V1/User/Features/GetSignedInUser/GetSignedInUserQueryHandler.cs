/*
 * Reads the caller's identity-provider tenant id and user unique identifier from the sign-in, asks
 * the repository for the matching login with its current user account, and maps it through the
 * injected creator. An unknown login yields null instead of an exception.
 */
using MediatR;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.Contracts.V1.User.Query;
using Brateria.Users.DbModel;
using Brateria.Users.Providers;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.User.Features.GetSignedInUser;

/// <summary>
/// Returns the stored login account of the signed-in user with its current user account; null
/// when the login has no stored account yet.
/// </summary>
internal sealed class GetSignedInUserQueryHandler : IRequestHandler<GetSignedInUserQuery, GetSignedInUserResponseDto?>
{
    private readonly ISignedInUserProvider _signedInUserProvider;
    private readonly IUserRepository _repository;
    /// <summary>
    /// Called only once a row has been found, so it never receives null from this handler.
    /// </summary>
    private readonly ICreator<IdPUser, GetSignedInUserResponseDto> _signedInUserCreator;

    public GetSignedInUserQueryHandler(ISignedInUserProvider signedInUserProvider, IUserRepository repository, ICreator<IdPUser, GetSignedInUserResponseDto> signedInUserCreator)
    {
        _signedInUserProvider = signedInUserProvider;
        _repository = repository;
        _signedInUserCreator = signedInUserCreator;
    }

    public async Task<GetSignedInUserResponseDto?> Handle(GetSignedInUserQuery request, CancellationToken cancellationToken)
    {
        // The tenant id and user unique identifier taken here together are the key the repository
        // matches the login row on.
        var signedInUser = _signedInUserProvider.GetSignedInUser();
        var idPUser = await _repository.GetIdPUserAndCurrentUserAsync(signedInUser.TenantId, signedInUser.UserUniqueIdentifier);

        // Callers must handle the nullable result; unlike the lookup by user id, no exception is
        // raised for a missing row.
        if (idPUser != null)
            return await _signedInUserCreator.CreateAsync(idPUser);

        return null;
    }
}
