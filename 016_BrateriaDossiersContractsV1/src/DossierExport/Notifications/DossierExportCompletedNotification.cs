using MediatR;

namespace Brateria.Dossiers.Contracts.V1.DossierExport.Notifications;

/// <summary>
/// Notification published when a dossier export job completes successfully.
/// </summary>
public record DossierExportCompletedNotification : INotification
{
    /// <summary>
    /// Export job public identifier
    /// </summary>
    public Guid ExportId { get; init; }

    /// <summary>
    /// File name to present for download
    /// </summary>
    public string FileName { get; init; } = null!;

    /// <summary>
    /// Route path used by the UI to download the file
    /// </summary>
    public string DownloadPath { get; init; } = null!;

    /// <summary>
    /// Final file size in bytes
    /// </summary>
    public long FileSize { get; init; }

    /// <summary>
    /// True when the export was split into multiple zip parts
    /// </summary>
    public bool IsZipParts { get; init; }

    /// <summary>
    /// Number of zip parts when IsZipParts is true
    /// </summary>
    public int? PartCount { get; init; }

    /// <summary>
    /// Completion time
    /// </summary>
    public DateTime CompletedAt { get; init; }
}
