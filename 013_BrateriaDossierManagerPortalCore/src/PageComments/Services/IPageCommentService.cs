/*
 * Returns one page of page comments for a dossier, optionally for a single document, ordered by a
 * named field, together with a PageModel.
 */
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;
using Brateria.DossierManager.Portal.Core.PageComments.ViewModels;

namespace Brateria.DossierManager.Portal.Core.PageComments.Services;

public interface IPageCommentService
{
    Task<(IReadOnlyCollection<PageCommentListItemViewModel>, PageModel)> GetDocumentComments(
        Guid? documentId,
        int dossierId,
        string orderByFieldName,
        int PageNumber,
        int PageSize);
}
