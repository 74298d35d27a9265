/*
 * Checks that an id was supplied, fetches that user account from the repository and maps it to
 * UserResponseDto with the injected creator.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.Contracts.V1.User.Query;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.User.Features.GetUserById;

/// <summary>
/// Returns one user account; an unknown id fails in the repository with KeyNotFoundException.
/// </summary>
internal sealed class GetUserByIdQueryHandler : IRequestHandler<GetUserByIdQuery, UserResponseDto>
{
    private readonly IUserRepository _repository;
    private readonly ICreator<DbModel.User, UserResponseDto> _userCreator;

    public GetUserByIdQueryHandler(IUserRepository repository, ICreator<DbModel.User, UserResponseDto> userCreator)
    {
        _repository = repository;
        _userCreator = userCreator;
    }

    public async Task<UserResponseDto> Handle(GetUserByIdQuery request, CancellationToken cancellationToken)
    {
        // Id is nullable on the query; rejecting null here is what makes the .Value access below
        // valid.
        if (request.Id is null)
            throw new RequiredPropertyIsNullException(nameof(request.Id));

        var user = await _repository.GetUserByIdAsync(request.Id.Value);

        // No null check is needed because the repository throws for an unknown id rather than
        // returning null, so the creator always receives a row.
        return await _userCreator.CreateAsync(user);
    }
}
