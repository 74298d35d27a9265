using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Portal.Contracts.V1.Exports.Enums;

/// <summary>
/// The state of a tracked dossier export as the API reports it (by name).
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum TrackedDossierExportStatus
{
    Queued,
    InProgress,
    Completed,
    Failed
}
