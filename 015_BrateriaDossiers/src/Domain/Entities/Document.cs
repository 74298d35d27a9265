/*
 * Describes one document stored in a dossier, mapped to the Dossiers.Document table, with the
 * dossier, the uploading user, files and subsets as related entities. Documents form a tree
 * through ParentDocumentId and RootDocumentId, and duplicate and similarity fields link copies
 * within a dossier. Members marked NotMapped have no column. Tags, IsRoot, IsProcessing and
 * IsInError are computed from stored values, while IsDuplicate, Level and Path only hold values
 * set in memory.
 */
using Brateria.Dossiers.Domain.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Dossiers.Domain.Entities
{
    [Table("Document", Schema = "Dossiers")]
    public class Document
    {
        public Guid Id { get; set; }
        public DocumentState State { get; set; }
        /// <summary>
        /// Get-only, so the list instance cannot be replaced; callers add to it or remove from it.
        /// </summary>
        public List<Subset> Subsets { get; } = new();
        public List<File> Files { get; set; } = new();
        public int DossierId { get; set; }
        public Dossier Dossier { get; set; }
        public int DocumentId { get; set; }
        public DateTime UploadedAt { get; set; }
        public int UploadedByUserId { get; set; }
        public User UploadedByUser { get; set; }
        /// <summary>
        /// StringLength caps this value at 255 characters for the column and for validation, as on
        /// OriginalFileName and HierarchyString.
        /// </summary>
        [StringLength(255)]
        public string FileName { get; set; }
        [StringLength(255)]
        public string OriginalFileName { get; set; }
        public string? Comment { get; set; }
        public string? CommentFromRemoving { get; set; }
        public bool IsDeleted { get; set; }
        /// <summary>
        /// Tags are stored as one string in TagsRaw, joined by the separator &lt;|&gt;, and reading
        /// splits that string and drops empty pieces. Setting null stores null and reads back as an
        /// empty array. Setting ["a", "", "b"] stores "a&lt;|&gt;&lt;|&gt;b" and reads back as
        /// ["a", "b"], and a tag that contains &lt;|&gt; reads back as two tags.
        /// </summary>
        [NotMapped]
        public string[] Tags
        {
            get => TagsRaw?.Split("<|>", StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>();
            set => TagsRaw = value != null ? string.Join("<|>", value) : null;
        }
        public string? TagsRaw { get; set; }
        public string OriginalFileExtension { get; set; }
        public bool? IsPublic { get; set; }
        public int? PageCountStart { get; set; }
        public int? PageCountEnd { get; set; }
        public string? OriginalFileCreatedBy { get; set; }
        public string DocumentHash { get; set; }
        public DateTime? OriginalFileCreationDate { get; set; }
        public DateTime? OriginalFileLastModifiedDate { get; set; }
        public string[]? RefusalGrounds { get; set; }
        public string? RefusalGroundsFromRemoving { get; set; }
        public Guid? ParentDocumentId { get; set; }
        public Document ParentDocument { get; set; }
        public IReadOnlyCollection<Document> ChildDocuments { get; set; }
        public Guid? RootDocumentId { get; set; }
        public Document RootDocument { get; set; }
        /// <summary>
        /// True only when RootDocumentId equals this document's own Id; a null RootDocumentId gives
        /// false.
        /// </summary>
        [NotMapped]
        public bool IsRoot => RootDocumentId == Id;
        public bool IsRemoved { get; set; }
        public Guid? TransactionId { get; set; }
        public string? SystemNote { get; set; }
        public int OrderIndex { get; set; }
        [StringLength(255)]
        public string HierarchyString { get; set; }
        [NotMapped]
        public bool IsDuplicate { get; set; }
        public bool? IsDeduplicated { get; set; }
        public bool? IsRemovedWithDeduplication { get; set; }
        public bool? IsRefused { get; set; }
        public int? DuplicateCount { get; set; }
        [NotMapped]
        public int? Level { get; set; }
        [NotMapped]
        public string? Path { get; set; }
        public bool IsZipRelatedToDoc { get; set; }
        public bool IsUnpacked { get; set; }
        public bool HasEmailCluster { get; set; }
        public bool HasSimilars { get; set; }
        public double? SimilarityScore { get; set; }
        public Guid? SimilarityGroupId { get; set; }
        public int? ProcessId { get; set; }
        public Uri? ManualValidationUrl { get; set; }
        public Guid? LockedByUserId { get; set; }
        public bool? SeqSynced { get; set; }
        public DocumentState? ProcessState { get; set; }
        public DocumentState? ErrorState { get; set; }
        /// <summary>
        /// A document is processing when ProcessState is set and ErrorState is not. Once ErrorState
        /// has a value, IsInError is true and IsProcessing is false, whatever ProcessState holds.
        /// </summary>
        [NotMapped]
        public bool IsProcessing => ProcessState.HasValue && !ErrorState.HasValue;
        [NotMapped]
        public bool IsInError => ErrorState.HasValue;

        public string? MetadataFields { get; set; }
        public bool IsFileNameInSync { get; set; }
        /// <summary>
        /// The identity-provider tenant that originally owned the document, when known.
        /// </summary>
        public Guid? OriginalOwnerId { get; set; }
        /// <summary>
        /// The preferred copy among the documents of the dossier with the same hash, set when
        /// duplicates are linked; null for a document whose hash occurs once.
        /// </summary>
        public Guid? DuplicateDocumentId { get; set; }
        public double? Accuracy { get; set; }
        public DeclarationStatus? DeclarationStatus { get; set; }
    }
}
