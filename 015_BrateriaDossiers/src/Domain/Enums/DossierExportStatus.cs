/*
 * Export states with implicit values from zero, so Queued is the default.
 */
namespace Brateria.Dossiers.Domain.Enums;

public enum DossierExportStatus
{
    Queued,
    InProgress,
    Completed,
    Failed
}
