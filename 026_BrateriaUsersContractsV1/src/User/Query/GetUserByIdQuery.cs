/*
 * MediatR request bound from the id query parameter, answered with one UserResponseDto.
 */
using Brateria.Users.Contracts.V1.User.Dto;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Users.Contracts.V1.User.Query;

public record GetUserByIdQuery : IRequest<UserResponseDto>
{
    [FromQuery(Name = "id")]
    public Guid? Id { get; set; }
}
