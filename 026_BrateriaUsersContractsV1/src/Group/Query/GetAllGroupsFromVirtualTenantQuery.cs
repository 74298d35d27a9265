/*
 * Query bound from the query string, asking for the groups of a virtual tenant and an
 * identity-provider tenant.
 */
using Brateria.Users.Contracts.V1.Group.Dto;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Users.Contracts.V1.Group.Query;

public record GetAllGroupsFromVirtualTenantQuery : IRequest<IEnumerable<GetGroupResponseDto>>
{
    /// <summary>
    /// A non-nullable Guid, so an absent parameter binds as Guid.Empty.
    /// </summary>
    [FromQuery(Name = "virtualTenantId")]
    public Guid VirtualTenantId { get; set; }

    [FromQuery(Name = "idpTenantId")]
    public Guid IdpTenantId { get; set; }
}
