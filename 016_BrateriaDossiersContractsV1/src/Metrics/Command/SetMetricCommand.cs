/*
 * MediatR request with no data; sending it yields a SetMetricResponseDto.
 */
using MediatR;

using Brateria.Dossiers.Contracts.V1.Metrics.Dto;

namespace Brateria.Dossiers.Contracts.V1.Metrics.Command;

public class SetMetricCommand : IRequest<SetMetricResponseDto> { }
