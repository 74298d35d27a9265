using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Portal.Core.Exports.ViewModels;

/// <summary>
/// Serialized by member name rather than number, so renaming a member changes the JSON.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum TrackedDossierExportStatusViewModel
{
    Queued,
    InProgress,
    Completed,
    Failed,
    PartiallyCompleted,

    // The name the export dialog uses for a queued export.
    Pending = Queued
}
