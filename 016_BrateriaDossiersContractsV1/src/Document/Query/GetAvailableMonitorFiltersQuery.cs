/*
 * MediatR request with no parameters; its handler returns every available monitor filter option in
 * one response.
 */
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Query;

public record GetAvailableMonitorFiltersQuery : IRequest<MonitorFilterResponseDto>;
