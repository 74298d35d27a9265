using Brateria.Users.Contracts.V1.IdPTenant.Dto;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Users.Contracts.V1.IdPTenant.Query;

/// <summary>
/// IdPTenantId is the identity provider's own tenant id, not the id of the IdPTenant row.
/// </summary>
public record GetIdPTenantByTenantIdQuery : IRequest<GetIdPTenantResponseDto>
{
    [FromQuery(Name = "idPTenantId")]
    public Guid? IdPTenantId { get; set; }
}
