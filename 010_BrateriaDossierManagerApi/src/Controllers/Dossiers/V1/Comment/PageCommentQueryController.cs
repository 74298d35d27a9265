/*
 * Returns page comments by filling a GetPageCommentsQuery from URL parameters and dispatching it
 * through MediatR, whose handler builds the GetPageCommentsResult.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Query;

namespace Brateria.DossierManager.Api.Controllers.Dossiers.V1.Comment;

[Route("api/dossiers/v1/DocumentComment")]
[Authorize(Roles = "IsTenantAdministrator, IsTenantCoordinator, IsTenantHandler, IsReadOnly")]
[ApiController]
public class PageCommentQueryController(ISender sender)
    : ControllerBase
{
    private readonly ISender _sender = sender;
    
    [HttpGet]
    public async ValueTask<GetPageCommentsResult>
        GetDocumentCommentByDocumentId([FromQuery] GetPageCommentsQuery query)
    {
        GetPageCommentsResult response = await _sender.Send(query);

        return response;
    }
}
