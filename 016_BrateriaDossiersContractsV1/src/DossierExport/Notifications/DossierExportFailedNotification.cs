using MediatR;

namespace Brateria.Dossiers.Contracts.V1.DossierExport.Notifications;

/// <summary>Published when the export pipeline aborts with an unrecoverable error.</summary>
public record DossierExportFailedNotification : INotification
{
    /// <summary>
    /// As a const this text is copied into callers when they compile, so other assemblies keep the
    /// old text until they are rebuilt.
    /// </summary>
    public const string GenericFailureMessage = "Er is een fout opgetreden tijdens het exporteren.";

    public Guid ExportId { get; init; }

    public string ErrorMessage { get; init; }

    public DateTime FailedAt { get; init; }
}
