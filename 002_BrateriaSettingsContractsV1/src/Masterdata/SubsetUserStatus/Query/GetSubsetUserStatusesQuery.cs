/*
 * Parameterless MediatR request, answered with an enumerable of masterdata response DTOs.
 */
using Brateria.Settings.Contracts.V1.Masterdata.Dto;
using MediatR;

namespace Brateria.Settings.Contracts.V1.Masterdata.SubsetUserStatus.Query;

public record GetSubsetUserStatusesQuery : IRequest<IEnumerable<GetMasterdataResponseDto>>;
