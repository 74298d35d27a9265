/*
 * Serves metric readings through MediatR, one action returning a collection and one returning the
 * current single reading. Like the logging controller, it has no base class and no ApiController
 * or Authorize attributes.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.Metrics.Dto;
using Brateria.Dossiers.Contracts.V1.Metrics.Query;

namespace Brateria.DossierManager.Api.Controllers.Dossiers.V1.Metric;

[Route("api/dossiers/v1/metric")]
public class MetricQueryController(ISender sender)
{
    private readonly ISender _sender = sender;

    [HttpGet("getMetric")]
    public async ValueTask<IEnumerable<GetMetricResponseDto>> GetMetric(GetMetricQuery query)
    {
        var result = await _sender.Send(query);
        return result;
    }

    [HttpGet("getCurrentMetric")]
    public async ValueTask<GetMetricResponseDto> GetCurrentMetric(GetCurrentMetricQuery query)
    {
        var result = await _sender.Send(query);
        return result;
    }
}
