/*
 * A single comment entry for a paged list, identifying its document and page, with author, time
 * stamp and file name.
 */
namespace Brateria.DossierManager.Portal.Core.PageComments.ViewModels;

public class PageCommentListItemViewModel
{
    public Guid Id { get; set; }
    public required string CommentText { get; set; }
    public int PageNumber { get; set; }
    public DateTime TimeStamp { get; set; }
    public Guid DocumentId { get; set; }
    public string Creator { get; set; }
    public string FileName { get; set; } = string.Empty;
}
