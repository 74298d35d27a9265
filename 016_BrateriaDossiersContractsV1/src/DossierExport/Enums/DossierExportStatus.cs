/*
 * Lists the states of an export job, serialized to JSON by member name, such as "InProgress",
 * rather than by number.
 */
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.DossierExport.Enums;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum DossierExportStatus
{
    Queued,
    InProgress,
    Completed,
    Failed
}
