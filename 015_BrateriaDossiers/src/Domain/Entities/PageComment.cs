/*
 * A plain EF Core entity mapped to Dossiers.PageComment that ties one comment text to a page of a
 * document.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Dossiers.Domain.Entities
{
    /// <summary>
    /// A comment placed on one page of a document.
    /// </summary>
    [Table("PageComment", Schema = "Dossiers")]
    public class PageComment
    {
        public Guid Id { get; set; }
        public Guid DocumentId { get; set; }
        public Document Document { get; set; }
        public int DossierId { get; set; }
        public DateTime TimeStamp { get; set; }
        public int PageNumber { get; set; }
        public string CommentText { get; set; }
        /// <summary>
        /// Creator is nullable, so a comment may carry no author.
        /// </summary>
        public string? Creator { get; set; }
    }
}
