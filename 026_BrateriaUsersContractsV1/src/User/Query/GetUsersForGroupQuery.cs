using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Users.Contracts.V1.User.Query;

/// <summary>
/// Answers the ids of the users in the group's virtual tenant that belong to the group.
/// </summary>
public record GetUsersForGroupQuery : IRequest<IEnumerable<Guid>>
{
    [FromQuery(Name = "externalGroupId")]
    public Guid ExternalGroupId { get; set; }
}
