/*
 * Parameterless MediatR request, answered with a sequence of IdPUserResponseDto.
 */
using Brateria.Users.Contracts.V1.User.Dto;
using MediatR;

namespace Brateria.Users.Contracts.V1.User.Query;

public record GetAllUsersQuery : IRequest<IEnumerable<IdPUserResponseDto>>;
