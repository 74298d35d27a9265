/*
 * Shows a confirmation dialog that deletes one group. The parent calls LoadGroup first, and
 * confirming runs DeleteGroup, which calls the group service, notifies the parent, shows a toast
 * and closes the dialog. A failure sets a flag that adds an alert to the body. Closing clears the
 * id and the flag before calling the parent's CloseCallBack.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using Brateria.DossierManager.Portal.Core.Users.Services;

namespace Brateria.DossierManager.Portal.TenantAdmin.Components;

public class DeleteGroupDialog : ComponentBase
{
    private Common.Components.Dialog.Dialog? _dialog;

    [Parameter, EditorRequired]
    public bool? IsVisible { get; set; }

    [Parameter, EditorRequired]
    public EventCallback CloseCallBack { get; set; }

    [Parameter, EditorRequired]
    public EventCallback OnSubmitCallBack { get; set; }

    [Inject]
    private IGroupService? _groupService { get; set; }

    private RenviRo? _toast { get; set; }

    private bool _errorOccurred = false;

    private Guid? _groupId { get; set; }

    /// <summary>
    /// Must be called before the user confirms, and again after each close, because closing sets
    /// the id back to null.
    /// </summary>
    public void LoadGroup(Guid groupId)
    {
        _groupId = groupId;
    }

    private async Task DeleteGroup()
    {
        // The guards run outside the try block, so a missing dialog reference or id throws instead
        // of showing a toast.
        if (_dialog == null)
        {
            throw new InvalidOperationException("Ref to _dialog is required!");
        }

        if (_groupId == null)
        {
            throw new InvalidOperationException("groupId is required!");
        }

        try
        {
            await _groupService!.DeleteGroup(_groupId.Value);
            
            await OnSubmitCallBack.InvokeAsync();
            
            _toast?.ShowSuccess("De groep is succesvol verwijderd", "Groep verwijderd");
            
            // The dialog closes only after the delete and the parent callback have succeeded.
            await _dialog.Close();
        }
        catch (Exception)
        {
            // On failure the dialog stays open with the id still set, so confirming again retries
            // the same delete.
            _errorOccurred = true;
            _toast?.ShowError("Er is een fout opgetreden tijdens het verwijderen van de Groep, probeer het opnieuw!",
                              "Groep verwijderen mislukt");
        }
    }

    private async void CloseCallBackInternal()
    {
        _errorOccurred    = false;
        _groupId = null;
        await CloseCallBack.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Common.Components.Dialog.Dialog>(0);
        builder.AddComponentParameter(1, "Title", "Verwijder groep");
        builder.AddComponentParameter(2, "DialogConfirmButtonText", "Verwijder");
        builder.AddComponentParameter(3, "ConfirmIconText", "trash3");
        // Gives the confirm button the danger colour for this destructive action.
        builder.AddComponentParameter(4, "ConfirmButtonColour", Colour.Danger);
        builder.AddComponentParameter(5, "OnSubmitCallBack", EventCallback.Factory.Create(this, DeleteGroup));
        builder.AddComponentParameter(6, "CloseCallBack", EventCallback.Factory.Create(this, CloseCallBackInternal));
        builder.AddComponentParameter(7, "IsVisible", IsVisible);
        builder.AddAttribute(8, "BodyTemplate", (RenderFragment)(body =>
        {
            body.AddMarkupContent(9, "\r\n        Weet u zeker dat u deze groep wilt verwijderen?\r\n");
            // The error alert is shown under the question until the dialog is closed.
            if (_errorOccurred)
            {
                body.AddMarkupContent(10, "<div class=\"alert alert-danger mt-3\" role=\"alert\">\r\n                An error occurred on the server while deleting group.\r\n            </div>");
            }
        }));
        builder.AddComponentReferenceCapture(11, value => _dialog = (Common.Components.Dialog.Dialog)value);
        builder.CloseComponent();
        builder.AddMarkupContent(12, "\r\n");
        builder.OpenComponent<RenviRo>(13);
        builder.AddComponentReferenceCapture(14, value => _toast = (RenviRo)value);
        builder.CloseComponent();
    }
}
