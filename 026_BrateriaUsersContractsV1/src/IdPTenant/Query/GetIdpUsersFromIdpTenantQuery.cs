/*
 * Asks for the login accounts of one identity-provider tenant, returned as IdPUserResponseDto
 * items.
 */
using Brateria.Users.Contracts.V1.User.Dto;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Users.Contracts.V1.IdPTenant.Query;

public record GetIdpUsersFromIdpTenantQuery : IRequest<IEnumerable<IdPUserResponseDto>>
{
    /// <summary>
    /// Nullable, so an absent parameter binds as null.
    /// </summary>
    [FromQuery(Name = "idPTenantId")]
    public Guid? IdPTenantId { get; set; }
}
