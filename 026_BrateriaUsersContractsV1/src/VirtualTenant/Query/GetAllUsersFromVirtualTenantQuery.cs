using Brateria.Users.Contracts.V1.User.Dto;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Users.Contracts.V1.VirtualTenant.Query;

/// <summary>
/// All users of the virtual tenant, inactive ones included.
/// </summary>
public record GetAllUsersFromVirtualTenantQuery : IRequest<IEnumerable<UserResponseDto>>
{
    [FromQuery(Name = "tenantId")]
    public Guid? TenantId { get; set; }
}
