using MediatR;

namespace Brateria.Dossiers.Contracts.V1.DossierExport.Notifications;

/// <summary>
/// Published once the export pipeline has committed to processing the
/// request (i.e. the status has transitioned to <c>InProgress</c>).
/// Drives the companion <c>OrderGenerationProgress</c> SignalR push the
/// frontend subscribes to for the progress modal.
/// </summary>
public record DossierExportStartedNotification : INotification
{
    public Guid ExportId { get; init; }

    /// <summary>
    /// Left as DateTime.MinValue if a publisher omits it. The kind is not enforced, so publishers
    /// must agree on UTC or local time.
    /// </summary>
    public DateTime StartedAt { get; init; }
}
