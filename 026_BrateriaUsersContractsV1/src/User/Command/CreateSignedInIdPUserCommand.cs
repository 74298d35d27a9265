using Brateria.Users.Contracts.V1.User.Dto;
using MediatR;

namespace Brateria.Users.Contracts.V1.User.Command;

/// <summary>
/// Creates the login account of the signed-in user, or finds it; the user comes from the sign-in, not from the body.
/// </summary>
public record CreateSignedInIdPUserCommand : IRequest<CreateSignedInIdPUserResponseDto>;
