/*
 * Maps the Dossiers.DocumentStats table, which keeps a per-document row of upload data, comment
 * and removal fields, tree position, state and duplicate counters. Its Dossier navigation points
 * to DossierStats, while ParentDocument, RootDocument and ChildDocuments point to Document
 * entities rather than to other DocumentStats rows. Unlike Document, it keeps tags only as the raw
 * TagsRaw string and has no computed members.
 */
using Brateria.Dossiers.Domain.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Dossiers.Domain.Entities
{
    [Table("DocumentStats", Schema = "Dossiers")]
    public class DocumentStats
    {
        public Guid Id { get; set; }
        public int DossierId { get; set; }
        public DossierStats Dossier { get; set; }
        public int DocumentId { get; set; }
        public DateTime UploadedAt { get; set; }
        public int UploadedByUserId { get; set; }
        public User UploadedByUser { get; set; }
        [StringLength(255)]
        public string FileName { get; set; }

        [StringLength(255)]
        public string OriginalFileName { get; set; }
        public string? Comment { get; set; }
        public string? CommentFromRemoving { get; set; }
        public bool IsDeleted { get; set; }
        public string? TagsRaw { get; set; }
        public Guid? ParentDocumentId { get; set; }
        public Document ParentDocument { get; set; }
        public IReadOnlyCollection<Document> ChildDocuments { get; set; }
        public Guid? RootDocumentId { get; set; }
        public Document RootDocument { get; set; }
        public bool IsRemoved { get; set; }

        public int OrderIndex { get; set; }
        [StringLength(255)]
        public string HierarchyString { get; set; }
        /// <summary>
        /// State always holds a value, while ProcessState and ErrorState may be null; Document
        /// derives its processing and error flags from these same two columns.
        /// </summary>
        public DocumentState State { get; set; }
        public DocumentState? ProcessState { get; set; }
        public DocumentState? ErrorState { get; set; }
        public string? SystemNote { get; set; }
        public bool? IsDeduplicated { get; set; }
        public bool? IsRemovedWithDeduplication { get; set; }
        public bool? IsRefused { get; set; }
        public int? DuplicateCount { get; set; }
    }
}
