/*
 * MediatR request carrying no parameters, answered with a sequence of GetProcessResponseDto.
 */
using MediatR;
using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;

namespace Brateria.Enterprise.DossierManager.Contracts.V1.Process.Query;

public record GetAllProcessesQuery() : IRequest<IEnumerable<GetProcessResponseDto>>;
