using MediatR;

namespace Brateria.Dossiers.Contracts.V1.DossierExport.Notifications;

/// <summary>
/// Published once every file has been written to uploadcontainer. The
/// handler emits a record-packager envelope and transitions the tracked
/// instance to ManifestSent.
/// </summary>
public record DossierExportContentPreparedNotification : INotification
{
    /// <summary>
    /// Identifies the tracked export instance that the handler moves to ManifestSent, so it must
    /// match the id used by the earlier notifications.
    /// </summary>
    public Guid ExportId { get; init; }

    public Guid TenantExternalId { get; init; }

    public int DossierId { get; init; }

    public string? FolderRoot { get; init; }

    /// <summary>
    /// When <c>true</c>, record-packager caps the first (manifest) envelope
    /// at a single zip part — the common case where the whole dossier fits
    /// in one part. When <c>false</c>, record-packager packs as many files
    /// per part as the size cap allows. Required by the record-packager
    /// contract on a non-MultipleFilesCreated envelope.
    /// </summary>
    public bool BlockZipParts { get; init; }
}
