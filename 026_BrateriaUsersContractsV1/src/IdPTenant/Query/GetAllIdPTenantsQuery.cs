/*
 * Parameterless query for all identity-provider tenants, each one as GetIdPTenantResponseDto.
 */
using Brateria.Users.Contracts.V1.IdPTenant.Dto;
using MediatR;

namespace Brateria.Users.Contracts.V1.IdPTenant.Query;

public record GetAllIdPTenantsQuery : IRequest<IEnumerable<GetIdPTenantResponseDto>>;
