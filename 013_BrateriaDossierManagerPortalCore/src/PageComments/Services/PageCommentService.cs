/*
 * Fetches one page of comments for a dossier from the downstream dossiers API, optionally narrowed
 * to one document, and maps each returned DTO through the injected creator. It returns the mapped
 * list together with a PageModel built from the response's total and page count. When nothing
 * usable comes back, it returns an empty list with PageModel(0, 0) instead.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using System.Web;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;
using Brateria.DossierManager.Portal.Core.PageComments.ViewModels;
using Brateria.DossierManager.Portal.Core.Handlers;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Query;

namespace Brateria.DossierManager.Portal.Core.PageComments.Services;

[ScopedLifetime]
internal sealed class PageCommentService : IPageCommentService
{
    private readonly IDownstreamApiHandler _downstreamApiHandler;
    private readonly ICreator<GetPageCommentResponseDto, PageCommentListItemViewModel> _documentCommentCreator;
    private readonly ILogger<PageCommentService> _logger;

    public PageCommentService(
        IDownstreamApiHandler downstreamApiHandler,
        ICreator<GetPageCommentResponseDto, PageCommentListItemViewModel> documentCommentCreator,
        ILogger<PageCommentService> logger
    )
    {
        _downstreamApiHandler = downstreamApiHandler;
        _documentCommentCreator = documentCommentCreator;
        _logger = logger;
    }

    public async Task<(IReadOnlyCollection<PageCommentListItemViewModel>, PageModel)> GetDocumentComments(Guid? documentId, int dossierId, string orderByFieldName, 
                                                                                                            int pageNumber, int pageSize)
    {
        string path = "api/dossiers/v1/DocumentComment";
        
        GetPageCommentsQuery query = new()
        {
            DossierId = dossierId,
            DocumentId = documentId, 
            SortByField = orderByFieldName ?? "", 
            PageNumber = pageNumber, 
            PageSize = pageSize
        };
        GetPageCommentsResult? response = await _downstreamApiHandler.GetAsync<GetPageCommentsQuery, GetPageCommentsResult>(query, path);

        List<PageCommentListItemViewModel> result = new ();
        // A null response and a response with no comment list are treated alike: they give an
        // empty list and zero totals, not an error.
        if (response == null || response.DocumentComments == null)
        {
            return (result, new PageModel(0, 0));
        }

        // Items are mapped one at a time in response order, so the returned list keeps the order
        // the server sent.
        foreach (GetPageCommentResponseDto documentComment in response.DocumentComments)
        {
            result.Add(await _documentCommentCreator.CreateAsync(documentComment));
        }
        
        return (result, new PageModel(response.Total, response.PageAmount));
    }
}
