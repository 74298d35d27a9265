/*
 * Carries a loaded dossier and whether it has anonymized files, for the export dialog.
 */
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

namespace Brateria.DossierManager.Portal.Exports.Models;

public sealed class ExportDialogLoadResult
{
    public required DossierViewModel Dossier { get; init; }

    public required bool HasAnonymizedFiles { get; init; }
}
