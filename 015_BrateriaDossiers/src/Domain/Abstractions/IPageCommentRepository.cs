/*
 * Declares storage for page comments per document or per dossier. It covers sorted, paged reads,
 * counting, create-or-update and deletes.
 */
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.Domain.Abstractions;

public interface IPageCommentRepository
{
    /// <summary>
    /// Paged reads return the count together with one page, and sortByField picks the ordering.
    /// </summary>
    Task<(int Count, IEnumerable<PageComment> documentComments)> GetDocumentCommentsByDocumentId(Guid documentId, int dossierId, string sortByField, int PageNumber, int PageSize);

    Task<int> CountDocumentComments(Guid documentId, int dossierId);

    Task<(int Count, IEnumerable<PageComment> documentComments)> GetDocumentCommentsByDossierId(int dossierId, string sortByField, int PageNumber, int PageSize);

    /// <summary>
    /// Both comment deletes return a bool. The bulk form takes a dossierId, while the single form
    /// takes the document id.
    /// </summary>
    Task<bool> DeleteDocumentComment(Guid documentCommentId, Guid documentId);
    Task<bool> DeleteDocumentCommentsByDocumentIds(IEnumerable<Guid> documentId, int dossierId);

    Task<Guid> CreateOrUpdateDocumentCommentAsync(PageComment documentComment);
    Task DeleteCommentsByDossierId(int dossierId);
}
