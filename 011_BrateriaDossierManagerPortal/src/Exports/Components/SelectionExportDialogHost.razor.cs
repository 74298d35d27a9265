/*
 * Opens the shared export dialog for a dossier, limited to the given documents, which are handed
 * on unchanged.
 */
using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.ComponentLibrary.Exports;

namespace Brateria.DossierManager.Portal.Exports.Components;

public partial class SelectionExportDialogHost
{
    private SharedExportDialogHost? _host;

    [Parameter]
    public EventCallback OnClosed { get; set; }

    public Task OpenAsync(int dossierId, IEnumerable<Guid> selectedDocumentIds)
    {
        // While the host reference is null, nothing opens and a completed task is returned.
        return _host?.OpenAsync(dossierId, selectedDocumentIds) ?? Task.CompletedTask;
    }
}
