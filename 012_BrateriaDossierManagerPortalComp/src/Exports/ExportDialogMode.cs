namespace Brateria.DossierManager.Portal.ComponentLibrary.Exports;

/// <summary>
/// What the export dialog exports: the whole dossier or the selected documents.
/// </summary>
public enum ExportDialogMode
{
    Dossier,
    Selection,

    // The export coordinator's name for the selection export.
    Documents = Selection
}
