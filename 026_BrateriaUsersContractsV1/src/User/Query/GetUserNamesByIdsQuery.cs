/*
 * MediatR request binding the repeated ids query parameter to a list, answered with strings.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Users.Contracts.V1.User.Query;

public record GetUserNamesByIdsQuery : IRequest<IEnumerable<string>>
{
    [FromQuery(Name = "ids")]
    public List<Guid>? Ids { get; set; }
}
