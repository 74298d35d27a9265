/*
 * MediatR request bound from the tenantId query parameter, answered with a sequence of
 * UserResponseDto.
 */
using Brateria.Users.Contracts.V1.User.Dto;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Users.Contracts.V1.VirtualTenant.Query;

public record GetUsersFromVirtualTenantQuery : IRequest<IEnumerable<UserResponseDto>>
{
    [FromQuery(Name = "tenantId")]
    public Guid? TenantId { get; set; }
}
