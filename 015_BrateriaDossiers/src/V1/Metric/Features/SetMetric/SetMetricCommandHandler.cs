using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Dossiers.Contracts.V1.Metrics.Command;
using Brateria.Dossiers.Contracts.V1.Metrics.Dto;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Metric.Features.SetMetric;

/// <summary>
/// Run by the daily metrics job: the repository stores the metric rows of every day not yet
/// recorded, up to yesterday.
/// </summary>
public class SetMetricCommandHandler : IRequestHandler<SetMetricCommand, SetMetricResponseDto>
{
    private readonly IDossierMetricRepository _repository;
    private readonly ILogger<SetMetricCommandHandler> _logger;

    public SetMetricCommandHandler(IDossierMetricRepository repository, ILogger<SetMetricCommandHandler> logger)
    {
        _repository = repository;
        _logger = logger;
    }

    public async Task<SetMetricResponseDto> Handle(SetMetricCommand request, CancellationToken cancellationToken)
    {
        await _repository.SetMetrics();

        _logger.LogInformation("Dossier metrics set.");

        return new SetMetricResponseDto();
    }
}
