using Brateria.Users.Contracts.V1.Group.Dto;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Users.Contracts.V1.Group.Query;

/// <summary>
/// Finds the group of a virtual tenant by its external id (the group name in the claims); null when none.
/// </summary>
public record GetGroupByNameAndVirtualTenantIdQuery : IRequest<GetGroupResponseDto?>
{
    [FromQuery(Name = "externalId")]
    public string? ExternalId { get; set; }

    [FromQuery(Name = "virtualTenantId")]
    public Guid VirtualTenantId { get; set; }
}
