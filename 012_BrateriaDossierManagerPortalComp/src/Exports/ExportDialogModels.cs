namespace Brateria.DossierManager.Portal.ComponentLibrary.Exports;

/// <summary>
/// Mutable view state for an export dialog. Kind drives the derived flags, and the remaining fields
/// hold text, errors and download links for the current stage.
/// </summary>
public sealed class ExportDialogViewState
{
    public ExportDialogStateKind Kind { get; set; }
    public string? StageText { get; set; }
    public string? ErrorType { get; set; }
    public string? ErrorMessage { get; set; }
    public string? SuccessMessage { get; set; }
    public bool IsZipParts { get; set; }
    public int? PartCount { get; set; }
    public string? DownloadUrl { get; set; }
    public IReadOnlyCollection<string> ErrorMessages { get; set; } = Array.Empty<string>();
    public IReadOnlyCollection<ExportDownloadPartModel> PartDownloadUrls { get; set; } = Array.Empty<ExportDownloadPartModel>();

    /// <summary>
    /// Completed still counts as busy, as do InQueue, InProgress and Downloading. Only None and
    /// Error are not busy.
    /// </summary>
    public bool IsBusy => Kind is ExportDialogStateKind.InProgress or ExportDialogStateKind.InQueue or ExportDialogStateKind.Completed or ExportDialogStateKind.Downloading;
    /// <summary>
    /// Every kind except None shows a status section.
    /// </summary>
    public bool HasStatusSection => Kind != ExportDialogStateKind.None;
    /// <summary>
    /// Retry is offered only in the Error state.
    /// </summary>
    public bool ShowRetryAction => Kind == ExportDialogStateKind.Error;
}

public sealed class ExportDownloadPartModel
{
    public string PartId { get; set; } = string.Empty;
    public string Url { get; set; } = string.Empty;
}
