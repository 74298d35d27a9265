/*
 * Opens the shared export dialog for a whole dossier by passing null as the document selection.
 */
using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.ComponentLibrary.Exports;

namespace Brateria.DossierManager.Portal.Exports.Components;

public partial class DossierExportDialogHost
{
    private SharedExportDialogHost? _host;

    [Parameter]
    public EventCallback OnClosed { get; set; }

    public Task OpenAsync(int dossierId)
    {
        // Until the host reference is set, nothing opens and an already completed task is
        // returned.
        return _host?.OpenAsync(dossierId, null) ?? Task.CompletedTask;
    }
}
