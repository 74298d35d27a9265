/*
 * MediatR request bound from the tenantId query parameter, answered with one
 * GetVirtualTenantResponseDto.
 */
using Brateria.Users.Contracts.V1.VirtualTenant.Dto;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Users.Contracts.V1.VirtualTenant.Query;

public record GetVirtualTenantByIdQuery : IRequest<GetVirtualTenantResponseDto>
{
    [FromQuery(Name = "tenantId")]
    public Guid? TenantId { get; set; }
}
