/*
 * Looks up one identity-provider tenant by the key of its row.
 */
using Brateria.Users.Contracts.V1.IdPTenant.Dto;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Users.Contracts.V1.IdPTenant.Query;

public record GetIdPTenantByIdQuery : IRequest<GetIdPTenantResponseDto>
{
    /// <summary>
    /// Has the same query-string name as the by-tenant-id query, but here it holds the row key.
    /// </summary>
    [FromQuery(Name = "idPTenantId")]
    public Guid? IdPTenantId { get; set; }
}
