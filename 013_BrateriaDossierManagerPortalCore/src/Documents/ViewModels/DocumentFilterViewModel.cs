namespace Brateria.DossierManager.Portal.Core.Documents.ViewModels;

/// <summary>
/// Holds the document filter chosen on screen. Each list starts empty rather than null, so callers
/// can add to it or iterate it without checking.
/// </summary>
public class DocumentFilterViewModel
{
    /// <summary>
    /// List of selected document states
    /// </summary>
    public List<DocumentState> SelectedDocumentStates { get; set; } = [];

    /// <summary>
    /// List of selected Subset guids
    /// </summary>
    public List<Guid> SelectedSubsets { get; set; } = [];

    /// <summary>
    /// List of selected tags
    /// </summary>
    public List<string> SelectedTags { get; set; } = [];
}
