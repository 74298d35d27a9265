/*
 * MediatR request bound from the idPTenantId query parameter, answered with a sequence whose
 * elements may be null.
 */
using Brateria.Users.Contracts.V1.VirtualTenant.Dto;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Users.Contracts.V1.VirtualTenant.Query;

public record GetVirtualTenantsByIdPTenantIdQuery : IRequest<IEnumerable<GetVirtualTenantResponseDto?>>
{
    [FromQuery(Name = "idPTenantId")]
    public Guid? IdPTenantId { get; set; }
}
