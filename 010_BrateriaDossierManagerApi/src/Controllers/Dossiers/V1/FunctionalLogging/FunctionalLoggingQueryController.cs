/*
 * Returns functional log entries by sending the query through MediatR. The class neither derives
 * from ControllerBase nor carries ApiController or Authorize attributes.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.FunctionalLogging.Dto;
using Brateria.Dossiers.Contracts.V1.FunctionalLogging.Query;

namespace Brateria.DossierManager.Api.Controllers.Dossiers.V1.FunctionalLogging;

[Route("api/dossiers/v1/logging")]
public class FunctionalLoggingQueryController(ISender sender)
{
    private readonly ISender _sender = sender;

    [HttpGet("getLogs")]
    public async ValueTask<GetLogsResponseDto> GetLogs(GetFunctionalLoggingQuery query)
    {
        var result = await _sender.Send(query);
        return result;
    }
}
