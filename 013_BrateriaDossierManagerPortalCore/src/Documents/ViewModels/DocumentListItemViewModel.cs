/*
 * Mutable record holding one document's row data for a list: identity, file name, comment, tags,
 * subsets, processing state and its original state, file metadata, hierarchy position, removal,
 * similarity, comment count, permission flags and page range. Because it is a record, equality
 * compares every property, and the array properties compare by reference.
 */
using Brateria.DossierManager.Portal.ComponentLibrary.Interfaces;

namespace Brateria.DossierManager.Portal.Core.Documents.ViewModels;

public record DocumentListItemViewModel : ISelectable
{
    /// <summary>
    /// Being required, IsSelected must be set in every object initializer, like DocumentId,
    /// DossierDocumentId, FileName and State.
    /// </summary>
    public required bool IsSelected { get; set; }

    public required Guid DocumentId { get; set; }

    public required int DossierDocumentId { get; set; }

    public required string FileName { get; set; }

    public string? Comment { get; set; }

    public string[]? Tags { get; set; }

    public string[]? SubsetNames { get; set; }

    public bool? IsDuplicate { get; set; }

    public required DocumentState State { get; set; }

    public DocumentState OriginalState { get; set; }

    public string? OriginalFileExtension { get; set; }

    public DateTime? OriginalFileCreationDate { get; set; }

    public DateTime? UploadedAt { get; set; }

    public int? Level { get; set; }

    public string? Path { get; set; }

    public Guid? ParentDocumentId { get; set; }

    public bool IsRemoved { get; set; }

    public string? SystemNote { get; set; }

    public bool HasEmailCluster { get; set; }

    public int CommentCount { get; set; }

    /// <summary>
    /// Computed on each read rather than stored, so it tracks CommentCount: 0 gives false, 3 gives
    /// true.
    /// </summary>
    public bool HasPageComments => CommentCount > 0;

    public bool? HasSimilars { get; set; }

    public double? SimilarityScore { get; set; }

    public bool CanMove { get; set; }

    public bool CanRecoverAndProcess { get; set; }

    public int? Page { get; set; }

    public int? PageCountEnd { get; set; }
}
