using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Users.Contracts.V1.User.Query;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.User.Features.GetUserNamesByIds;

/// <summary>
/// Returns the user names of the accounts with the given ids; ids without an account are skipped.
/// </summary>
internal sealed class GetUserNamesByIdsQueryHandler : IRequestHandler<GetUserNamesByIdsQuery, IEnumerable<string>>
{
    private readonly IUserRepository _repository;

    public GetUserNamesByIdsQueryHandler(IUserRepository repository)
    {
        _repository = repository;
    }

    public async Task<IEnumerable<string>> Handle(GetUserNamesByIdsQuery request, CancellationToken cancellationToken)
    {
        if (request.Ids is null)
            throw new RequiredPropertyIsNullException(nameof(request.Ids));

        return await _repository.GetUserNamesByIdsAsync(request.Ids);
    }
}
