/*
 * Holds a reduced set of document fields in the Dossiers.DocumentRecord table: dossier and
 * document numbers, file names, hash and original-file metadata, tree position, and duplicate and
 * removal flags. Its parent, root and child navigations point to other DocumentRecord rows, so the
 * tree stays within this table.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Dossiers.Domain.Entities
{
    [Table("DocumentRecord", Schema = "Dossiers")]
    public class DocumentRecord
    {
        public Guid Id { get; set; }

        public int DossierId { get; set; }
        public int DocumentId { get; set; }
        public string? OriginalFileCreatedBy { get; set; }
        public string DocumentHash { get; set; }
        public DateTime? OriginalFileCreationDate { get; set; }
        public DateTime? OriginalFileLastModifiedDate { get; set; }

        [StringLength(255)]
        public string FileName { get; set; }

        [StringLength(255)]
        public string OriginalFileName { get; set; }
        public Guid? ParentDocumentId { get; set; }
        public DocumentRecord ParentDocument { get; set; }
        public IReadOnlyCollection<DocumentRecord> ChildDocuments { get; set; }
        public Guid? RootDocumentId { get; set; }
        public DocumentRecord RootDocument { get; set; }
        /// <summary>
        /// Computed, not stored: true only when RootDocumentId equals Id, and false when
        /// RootDocumentId is null.
        /// </summary>
        [NotMapped]
        public bool IsRoot => RootDocumentId == Id;
        public int OrderIndex { get; set; }
        [StringLength(255)]
        public string HierarchyString { get; set; }
        [NotMapped]
        public bool IsDuplicate { get; set; }
        public bool? IsDeduplicated { get; set; }
        public bool? IsRemovedWithDeduplication { get; set; }
        public bool IsRemoved { get; set; }
    }
}
