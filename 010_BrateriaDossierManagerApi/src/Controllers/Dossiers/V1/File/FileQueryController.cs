/*
 * Looks up a file by document id and file type by passing the query to MediatR and returning the
 * handler's DTO. The single action is restricted to one role, named by IsInternalUseOnly.RoleName.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.File.Dto;
using Brateria.Dossiers.Contracts.V1.File.Query;
using Brateria.DossierManager.Api.Security;

namespace Brateria.DossierManager.Api.Controllers.Dossiers.V1.File;

[Route("api/dossiers/v1/file")]
[ApiController]
public class FileQueryController(ISender sender) : ControllerBase
{
    private readonly ISender _sender = sender;

    [HttpGet("GetByDocumentIdAndFileType")]
    [Authorize(Roles = IsInternalUseOnly.RoleName)]
    public async ValueTask<GetFileResponseDto> GetFileByDocumentIdAndFileType(GetFileByDocumentIdAndFileTypeQuery query)
    {
        var result = await _sender.Send(query);
        return result;
    }
}
