/*
 * Forwards a GET for a dossier's emails to MediatR and returns the handler's collection of email
 * DTOs unchanged. The controller carries no Authorize attribute of its own.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.Emails.Dto;
using Brateria.Dossiers.Contracts.V1.Emails.Query;

namespace Brateria.DossierManager.Api.Controllers.Dossiers.V1.Emails;

[Route("api/dossiers/v1/email")]
[ApiController]
public class EmailQueryController(ISender sender) : ControllerBase
{
    private readonly ISender _sender = sender;
    [HttpGet("getEmails")]
    public async Task<IEnumerable<GetEmailResponseDto>> GetFromRoot(GetEmailsQuery query)
    {
        var result = await _sender.Send(query);
        return result;
    }
}
