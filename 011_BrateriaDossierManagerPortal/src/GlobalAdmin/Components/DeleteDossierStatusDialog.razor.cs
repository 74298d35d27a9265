/*
 * Shows a confirmation dialog for permanently deleting one dossier status, and deletes it when the
 * user confirms. A parent keeps a reference to this component, calls LoadStatusId, and controls
 * visibility through IsVisible. The wrapped Dialog runs DeleteDossierStatus on submit and
 * CloseCallBackInternal on close. A failed delete keeps the dialog open with an error alert, and
 * closing clears both the id and the error flag so the next opening starts fresh.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using Brateria.DossierManager.Portal.Core.Dossiers.Services;

namespace Brateria.DossierManager.Portal.GlobalAdmin.Components;

public class DeleteDossierStatusDialog : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public bool? IsVisible { get; set; }

    /// <summary>
    /// Not a [Parameter], so it is set only through LoadStatusId and cleared on close; it stays
    /// null until a parent loads it.
    /// </summary>
    public Guid? StatusId { get; set; }

    [Parameter]
    [EditorRequired]
    public EventCallback CloseCallBack { get; set; }

    private Dialog? _dialog;
    private bool _errorOccurred;

    [Inject]
    private IDossierStatusService _statusService { get; init; } = null!;

    /// <summary>
    /// Lets a parent force a re-render from any thread, because InvokeAsync moves StateHasChanged
    /// onto the renderer's context.
    /// </summary>
    public void UpdateColour()
    {
        InvokeAsync(StateHasChanged);
    }

    private async Task DeleteDossierStatus()
    {
        if (_dialog == null)
        {
            throw new InvalidOperationException("Ref to _dialog is required!");
        }

        if (StatusId is null)
        {
            throw new InvalidOperationException("StatusId is required!");
        }

        // Any exception from the service or from closing is turned into _errorOccurred. The
        // handler is an EventCallback bound to this component, so Blazor re-renders afterwards and
        // the alert appears.
        try
        {
            await _statusService.DeleteDossierUserStatus(StatusId.Value);
            await _dialog.Close();
        }
        catch (Exception)
        {
            _errorOccurred = true;
        }
    }

    public void LoadStatusId(Guid statusId)
    {
        StatusId = statusId;
    }

    private async Task CloseCallBackInternal()
    {
        StatusId = null;
        _errorOccurred = false;
        await CloseCallBack.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", "Verwijder DossierStatus");
        builder.AddComponentParameter(2, "DialogConfirmButtonText", "Verwijder");
        builder.AddComponentParameter(3, "ConfirmIconText", "trash3");
        builder.AddComponentParameter(4, "ConfirmButtonColour", Colour.Danger);
        builder.AddComponentParameter(5, "OnSubmitCallBack", EventCallback.Factory.Create(this, DeleteDossierStatus));
        builder.AddComponentParameter(6, "CloseCallBack", EventCallback.Factory.Create(this, CloseCallBackInternal));
        builder.AddComponentParameter(7, "IsVisible", IsVisible);
        builder.AddAttribute(8, "BodyTemplate", (RenderFragment)(body =>
        {
            body.AddMarkupContent(9, "<div class=\"container\"><p>Weet u zeker dat u de geselecteerde status <b>definitief</b> wilt verwijderen?</p></div>");
            if (_errorOccurred)
            {
                body.AddMarkupContent(10, "<div class=\"alert alert-danger mt-3\" role=\"alert\">\r\n                An error occurred on the server while deleting dossier state.\r\n            </div>");
            }
        }));
        // The reference is assigned only after the dialog has rendered, so DeleteDossierStatus
        // cannot succeed before the first render.
        builder.AddComponentReferenceCapture(11, value => _dialog = (Dialog)value);
        builder.CloseComponent();
    }
}
