/*
 * Rejects a null id list, loads the matching accounts in a single repository call and maps each to
 * UserResponseDto, wrapping the sequence in the response DTO.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.Contracts.V1.User.Query;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.User.Features.GetUsersByIds;

/// <summary>
/// Returns the user accounts with the given ids; ids without an account are left out.
/// </summary>
internal sealed class GetUsersByIdsQueryHandler : IRequestHandler<GetUsersByIdsQuery, GetUsersByIdsResponseDto>
{
    private readonly IUserRepository _repository;
    private readonly ICreator<DbModel.User, UserResponseDto> _userCreator;

    public GetUsersByIdsQueryHandler(IUserRepository repository, ICreator<DbModel.User, UserResponseDto> userCreator)
    {
        _repository = repository;
        _userCreator = userCreator;
    }

    public async Task<GetUsersByIdsResponseDto> Handle(GetUsersByIdsQuery request, CancellationToken cancellationToken)
    {
        // Only null is rejected; an empty list is passed on to the repository.
        if (request.Ids is null)
            throw new RequiredPropertyIsNullException(nameof(request.Ids));

        var users = await _repository.GetUsersByIdsAsync(request.Ids);

        // Users holds one DTO per row returned; for example, ids a, b and c with only a and c
        // stored give two entries.
        return new GetUsersByIdsResponseDto
        {
            Users = await users.SelectAsync(_userCreator.CreateAsync)
        };
    }
}
