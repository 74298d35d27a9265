using Brateria.Users.Contracts.V1.User.Dto;
using MediatR;

namespace Brateria.Users.Contracts.V1.User.Query;

/// <summary>
/// The users (one per virtual tenant) of the signed-in login account.
/// </summary>
public record GetUsersByIdpUserQuery : IRequest<GetUsersByIdpUserResponseDto>;
