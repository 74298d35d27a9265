/*
 * Serves read endpoints for documents, with each one dispatching its bound query through MediatR
 * and returning the handler's result unchanged. The class-level role list gates all actions.
 * GetByDossierId first sends a rehash command for the same dossier and then the listing query. The
 * two monitor actions also require IsGlobalAdmin.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Query;

namespace Brateria.DossierManager.Api.Controllers.Dossiers.V1.Document;

[Route("api/dossiers/v1/document")]
[Authorize(Roles = "IsTenantCoordinator, IsTenantAdministrator, IsTenantHandler, IsReadOnly")]
[ApiController]
public class DocumentQueryController(ISender sender)
    : ControllerBase
{
    private readonly ISender _sender = sender;

    /// <summary>
    /// There is no binding attribute, so under [ApiController] this complex parameter is read from
    /// the request body.
    /// </summary>
    [HttpGet("GetById")]
    public async ValueTask<GetDocumentResponseDto>
        GetDocumentById(GetDocumentByIdQuery query)
    {
        GetDocumentResponseDto response = await _sender.Send(query);

        return response;
    }

    [HttpGet("GetByDossierId")]
    public async ValueTask<GetDocumentsResult>
        GetDocumentsByDossierId(GetDocumentsByDossierIdQuery query)
    {
        // The rehash command types are fully qualified because their namespace is not imported,
        // and its DossierId property holds a request DTO that carries the dossier id taken from
        // the incoming query.
        var rehashCommand = new Brateria.DossierManager.Contracts.V1.Document.Command.ReHashDocumentsCommand
        {
            DossierId = new Brateria.DossierManager.Contracts.V1.Document.Dto.ReHashDocumentsRequestDto()
            {
                DossierId = query.DossierId
            }
        };
        // The rehash is awaited before the listing query is sent, so the list reflects whatever
        // the rehash handler changed. If the rehash throws, no listing is returned.
        await _sender.Send(rehashCommand);
        
        // This reuses the same query object whose DossierId seeded the rehash, so both calls
        // target one dossier.
        GetDocumentsResult response = await _sender.Send(query);
        
        return response;
    }

    /// <summary>
    /// The IEnumerable result is serialized as a JSON array, and an empty sequence yields an empty
    /// array.
    /// </summary>
    [HttpGet("GetHierarchyByIds")]
    public async ValueTask<IEnumerable<GetDocumentResponseDto>>
        GetDocumentHierarchyFromDocumentIds(GetDocumentHierarchyFromDocumentIdsQuery query)
    {
        IEnumerable<GetDocumentResponseDto> response = await _sender.Send(query);

        return response;
    }

    [HttpGet("GetOriginalHierarchyById")]
    public async ValueTask<DocumentOriginalHierarchyResponseDto>
        GetDocumentOriginalHierarchyFromDocumentId(GetDocumentOriginalHierarchyQuery query)
    {
        DocumentOriginalHierarchyResponseDto response = await _sender.Send(query);

        return response;
    }

    [HttpGet("GetBySubsetId")]
    public async ValueTask<IEnumerable<GetDocumentResponseDto>>
        GetDocumentsBySubsetId(GetDocumentsBySubsetIdQuery query)
    {
        IEnumerable<GetDocumentResponseDto> response = await _sender.Send(query);

        return response;
    }

    [HttpGet("GetUsedTagsByDossierId")]
    public async ValueTask<GetTagsResponseDto> GetUsedTagsByDossierId(GetUsedDocumentTagsByDossierIdQuery query)
    {
        var response = await _sender.Send(query);
        return response;
    }

    [HttpGet("Duplicates")]
    public async ValueTask<GetDuplicateDocumentsResponseDto>
        GetDuplicates(GetDuplicateDocumentsQuery query)
    {
        var response = await _sender.Send(query);

        return response;
    }
    
    /// <summary>
    /// [FromQuery] takes this query's values from the URL, unlike the other actions here, which
    /// bind without an attribute.
    /// </summary>
    [HttpGet("Similars")]
    public async ValueTask<IEnumerable<GetDocumentResponseDto>>
        GetDocumentSimilarsById([FromQuery] GetDocumentMLTResultsQuery query)
    {
        IEnumerable<GetDocumentResponseDto> response = await _sender.Send(query);

        return response;
    }


    /// <summary>
    /// This attribute adds to the class-level one, so a caller needs IsGlobalAdmin and also one of
    /// the class's roles.
    /// </summary>
    [HttpGet("monitorDocuments")]
    [Authorize(Roles = "IsGlobalAdmin")]
    public async ValueTask<MonitorDocumentsResult>
        GetMonitorDocuments([FromQuery]GetMonitorDocumentsQuery query)
    {
        var response = await _sender.Send(query);
        return response;
    }
    
    [HttpGet("monitorFilters")]
    [Authorize(Roles = "IsGlobalAdmin")]
    public async ValueTask<MonitorFilterResponseDto>
        GetAvailableMonitorFilters()
    {
        // The action takes no input, so it sends a new query with default property values.
        var response = await _sender.Send(new  GetAvailableMonitorFiltersQuery());
        return response;
    }
}
