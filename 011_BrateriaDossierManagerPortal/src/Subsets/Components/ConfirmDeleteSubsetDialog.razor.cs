/*
 * Asks for confirmation before deleting one subset. A parent calls SetData with the subset's id,
 * and submitting sends that id to ISubsetService.DeleteSubset. The result is shown through an
 * optional toast, and on both success and failure the id is cleared and the parent's close
 * callback is invoked.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Core.Subsets.Services;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;

namespace Brateria.DossierManager.Portal.Subsets.Components;

public sealed partial class ConfirmDeleteSubsetDialog
{
    private bool _errorOccurred;

    [Parameter] [EditorRequired] public bool? IsVisible { get; set; }
    [Parameter] [EditorRequired] public EventCallback CloseCallBack { get; set; }
    [Parameter] [EditorRequired] public EventCallback OnSubmitCallback { get; set; }

    [Inject] private ISubsetService SubsetService { get; set; } = null!;

    [Inject] private ILogger<ConfirmDeleteSubsetDialog> Logger { get; set; } = null!;

    private RenviRo? _toast { get; set; }
    private Dialog? _dialog { get; set; }
    /// <summary>
    /// Set only through SetData and cleared whenever the dialog closes. DeleteSubset refuses to run
    /// while it is empty.
    /// </summary>
    private Guid? SubsetId { get; set; }

    public async Task DeleteSubset()
    {
        // Thrown outside the try block, so a missing id reaches the caller instead of producing an
        // error toast.
        if (!SubsetId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(SubsetId));
        }

        try
        {
            await SubsetService.DeleteSubset(SubsetId.Value);
            _toast?.ShowSuccess("Het verwijderen van de subset is gelukt.", "Subset verwijderd.");
            CloseCallBackInternal();
        }
        catch (Exception ex)
        {
            // Any service failure is logged at debug level and shown to the user, not rethrown.
            // Callers of DeleteSubset therefore see it complete normally either way.
            Logger.LogDebug("An exception occurred while trying to delete a subset, Exception: {Exception}", ex);
            _toast?.ShowError("Het verwijderen van de subset is mislukt. Probeer het nog eens.", "Subset verwijderen mislukt.");
            CloseCallBackInternal();
        }
    }

    public void SetData(Guid subsetId)
    {
        SubsetId = subsetId;
    }

    private async void OnSubmitCallbackInternal()
    {
        _errorOccurred = false;
        await DeleteSubset();
        // Because DeleteSubset catches service errors, the parent's submit callback runs after a
        // failed delete as well as after a successful one.
        await OnSubmitCallback.InvokeAsync();

        SubsetId = null;

        CloseCallBackInternal();
    }

    private async void CloseCallBackInternal()
    {
        _errorOccurred = false;
        SubsetId = null;
        await CloseCallBack.InvokeAsync();
    }
}
