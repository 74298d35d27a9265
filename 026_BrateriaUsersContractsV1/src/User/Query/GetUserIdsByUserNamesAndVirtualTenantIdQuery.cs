using Brateria.Users.Contracts.V1.User.Dto;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Users.Contracts.V1.User.Query;

/// <summary>
/// Only active users of the virtual tenant are found; names without a user are left out of the answer.
/// </summary>
public record GetUserIdsByUserNamesAndVirtualTenantIdQuery : IRequest<IReadOnlyCollection<GetUserIdByUserNameResponseDto>>
{
    [FromQuery(Name = "virtualTenantId")]
    public Guid? VirtualTenantId { get; set; }

    [FromQuery(Name = "userNames")]
    public IReadOnlyCollection<string>? UserNames { get; set; }
}
