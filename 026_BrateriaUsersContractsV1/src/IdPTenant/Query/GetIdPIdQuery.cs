using Brateria.Users.Contracts.V1.IdPTenant.Dto;
using MediatR;

namespace Brateria.Users.Contracts.V1.IdPTenant.Query;

/// <summary>
/// Asks for the identity provider id of the virtual tenant in the caller's claims.
/// </summary>
public record GetIdPIdQuery : IRequest<GetIdPIdResponseDto>;
