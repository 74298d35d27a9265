/*
 * Holds a user's export choices, with most content flags on by default. Clone returns an
 * independent copy, so an edit can be made and discarded without touching the original.
 */
namespace Brateria.DossierManager.Portal.ComponentLibrary.Exports;

public sealed class ExportOptionsModel
{
    public bool IncludeInventoryList { get; set; } = true;
    public bool IncludeOriginalFiles { get; set; } = true;
    public bool IncludeIntermediateFiles { get; set; } = true;
    public bool IncludeAnonymizedFiles { get; set; } = true;
    public bool IncludeAnnotation { get; set; } = true;
    public bool IncludePageNumbers { get; set; } = true;
    /// <summary>
    /// Not initialised, so it starts at the default value of its type.
    /// </summary>
    public ExportAnnotationPosition AnnotationPosition { get; set; }
    /// <summary>
    /// ExportToWorkflow and CanExportToWorkflow are separate flags. This model does not tie one to
    /// the other.
    /// </summary>
    public bool ExportToWorkflow { get; set; }
    public bool CanExportToWorkflow { get; set; }
    /// <summary>
    /// Starts true, unlike the other capability flags, which start false.
    /// </summary>
    public bool HasAnonymizedFiles { get; set; } = true;
    public bool IncludeFileName { get; set; }
    public bool SupportsAnnotationOptions { get; set; }
    /// <summary>
    /// Null means no count was supplied, which is distinct from zero.
    /// </summary>
    public int? SelectedDocumentCount { get; set; }

    /// <summary>
    /// Assigns each of the thirteen properties to a new instance. A property added later must also
    /// be added here, or the copy silently falls back to its default.
    /// </summary>
    public ExportOptionsModel Clone()
    {
        return new ExportOptionsModel
        {
            IncludeInventoryList = IncludeInventoryList,
            IncludeOriginalFiles = IncludeOriginalFiles,
            IncludeIntermediateFiles = IncludeIntermediateFiles,
            IncludeAnonymizedFiles = IncludeAnonymizedFiles,
            IncludeAnnotation = IncludeAnnotation,
            IncludePageNumbers = IncludePageNumbers,
            AnnotationPosition = AnnotationPosition,
            ExportToWorkflow = ExportToWorkflow,
            CanExportToWorkflow = CanExportToWorkflow,
            HasAnonymizedFiles = HasAnonymizedFiles,
            IncludeFileName = IncludeFileName,
            SupportsAnnotationOptions = SupportsAnnotationOptions,
            SelectedDocumentCount = SelectedDocumentCount
        };
    }
}
