/*
 * MediatR request binding the repeated ids query parameter to a list, answered with one
 * GetUsersByIdsResponseDto.
 */
using Brateria.Users.Contracts.V1.User.Dto;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Users.Contracts.V1.User.Query;

public record GetUsersByIdsQuery : IRequest<GetUsersByIdsResponseDto>
{
    [FromQuery(Name = "ids")]
    public List<Guid>? Ids { get; set; }
}
