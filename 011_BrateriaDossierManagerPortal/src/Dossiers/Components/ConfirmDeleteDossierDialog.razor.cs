/*
 * Confirms and performs the removal of a dossier. SetData must run first: it stores the dossier
 * id, fetches the dossier to learn its external tenant id, and returns true on success. A
 * Forbidden HTTP response instead shows a warning and sends the user to the portal's base address,
 * while any other HttpRequestException just returns false. MarkDocumentsAsRemoved then marks the
 * dossier removed using both stored ids, logs, shows a toast and notifies the parent through
 * OnSubmitCallBack. Finally CloseCallBackInternal clears the stored ids and invokes CloseCallBack.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using Brateria.DossierManager.Portal.Core.Dossiers.Services;
using Brateria.DossierManager.Portal.Core.Subsets.Services;
using System.Net;

namespace Brateria.DossierManager.Portal.Dossiers.Components;

public partial class ConfirmDeleteDossierDialog : ComponentBase
{
    private Dialog _dialog = default!;

    private bool _errorOccurred;

    private int? DossierId { get; set; }
    private Guid? TenantId { get; set; }

    [Parameter, EditorRequired]
    public bool? IsVisible { get; set; }

    [Parameter, EditorRequired]
    public EventCallback OnSubmitCallBack { get; set; }

    [Parameter, EditorRequired]
    public EventCallback CloseCallBack { get; set; }

    [Inject]
    protected IDossierService DossierService { get; set; } = default!;

    [Inject]
    protected ISubsetService SubsetService { get; set; } = default!;

    [Inject]
    private ILogger<ConfirmDeleteDossierDialog> Logger { get; set; } = default!;

    private RenviRo? _toast { get; set; } = default!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    public async Task MarkDocumentsAsRemoved()
    {
        try
        {
            // The removal call needs both ids. If SetData did not complete, nothing is removed and
            // no success toast or submit callback fires, yet the dialog still closes.
            if (DossierId != null)
            {
                if (TenantId != null)
                {
                    await DossierService.MarkDossierAsRemoved(DossierId.Value, TenantId.Value);
                    if (Logger.IsEnabled(LogLevel.Information))
                    {
                        Logger.LogInformation(
                            "Dossier with id: {DossierId} has been deleted",
                            DossierId);
                    }

                    _toast?.ShowSuccess(
                        "Het verwijderen van het dossier is gelukt.",
                        "Dossier verwijderd.");

                    await OnSubmitCallBack.InvokeAsync();
                }
            }

            CloseCallBackInternal();
        }
        catch (Exception)
        {
            _toast?.ShowError(
                "Het verwijderen van het dossier is mislukt. Probeer het nog eens.",
                "Dossier verwijderen mislukt.");

            // The dossier id is still available for this log entry because the stored ids are only
            // cleared by the CloseCallBackInternal call that follows.
            if (Logger.IsEnabled(LogLevel.Information))
            {
                Logger.LogInformation("Dossier with id: {DossierId} has been unsuccesfully deleted", DossierId);
            }

            CloseCallBackInternal();
        }
    }

    public async Task<bool> SetData(int dossierId)
    {
        try
        {
            // The id is stored before the fetch, so it stays set even when the fetch throws and
            // false is returned.
            DossierId = dossierId;

            var dossier = await DossierService.GetDossierById(dossierId);

            TenantId = dossier.ExternalTenantId;
            return true;
        }
        catch (HttpRequestException ex)
        {
            if (ex.StatusCode == HttpStatusCode.Forbidden)
            {
                _toast?.ShowWarning("Er zijn mogelijk meerdere omgevingen actief. Sluit deze eerst en probeer het daarna opnieuw.", "Je kunt dit dossier nu niet openen. ");
                NavigationManager.NavigateTo(NavigationManager.BaseUri);
            }
        }

        return false;
    }

    private async void CloseCallBackInternal()
    {
        // Clearing both ids means a later MarkDocumentsAsRemoved without a new SetData removes
        // nothing.
        _errorOccurred = false;
        DossierId = null;
        TenantId = null;
        await CloseCallBack.InvokeAsync();
    }
}
