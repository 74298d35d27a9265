/*
 * Shows a dialog for assigning a group to a tenant: the user enters a group name, an external
 * group id and four role flags, and submitting creates the group through the group service. The
 * parent must call LoadTenant with both tenant ids before the user submits, because
 * UpdateAssignedGroups throws while either id is missing. The form inputs write straight into
 * private fields, which the body template reads back on every render. A successful submit notifies
 * the parent, shows a success toast and closes the dialog. Closing clears every field and then
 * calls the parent's CloseCallBack, so each opening starts from an empty form.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;
using Brateria.DossierManager.Portal.Core.Users.Services;

namespace Brateria.DossierManager.Portal.TenantAdmin.Components;

public class AssignGroupToTenantDialog : ComponentBase
{
    /// <summary>
    /// Set by the reference capture in BuildRenderTree, so it stays null until the first render;
    /// UpdateAssignedGroups needs it in order to close the dialog.
    /// </summary>
    private Common.Components.Dialog.Dialog? _dialog;

    [Parameter, EditorRequired]
    public bool? IsVisible { get; set; }

    [Parameter, EditorRequired]
    public EventCallback CloseCallBack { get; set; }

    [Parameter, EditorRequired]
    public EventCallback OnSubmitCallBack { get; set; }

    [Inject]
    private ITenantService? _tenantService { get; set; }

    [Inject]
    private IGroupService? _groupService { get; set; }

    /// <summary>
    /// Captured at render time; every call goes through ?., so messages are silently skipped while
    /// it is still null.
    /// </summary>
    private RenviRo? _toast { get; set; }

    /// <summary>
    /// Set when any step of a submit throws, which adds the red alert to the body; only
    /// CloseCallBackInternal clears it again.
    /// </summary>
    private bool _errorOccurred = false;
    
    [Inject]
    private IUserService? _userService { get; set; }

    /// <summary>
    /// Comes from LoadTenant and is cleared on close, so reopening the dialog needs another
    /// LoadTenant call.
    /// </summary>
    private Guid? _virtualTenantId { get; set; }
    
    private Guid? _idpTenantId { get; set; }
    /// <summary>
    /// Bound to the name input; it stays null until the user types, which makes submit throw, but
    /// an empty string passes the null check.
    /// </summary>
    private string? _groupName { get; set; }
    private string? _externalGroupId { get; set; }

    /// <summary>
    /// The four role flags are sent to CreateGroup in this order: administrator, coordinator,
    /// handler, read-only.
    /// </summary>
    private bool _isTenantAdministrator { get; set; }
    private bool _isTenantCoordinator { get; set; }
    private bool _isTenantHandler { get; set; }
    private bool _isReadOnly { get; set; }

    /// <summary>
    /// The first argument fills the virtual tenant id and the second fills the identity-provider
    /// tenant id, which CreateGroup receives in that same order.
    /// </summary>
    public void LoadTenant(Guid tenantId, Guid idpTenantId)
    {
        _virtualTenantId = tenantId;
        _idpTenantId = idpTenantId;
    }

    private async Task UpdateAssignedGroups()
    {
                // These guards sit outside the try block, so a missing reference, id or name
                // throws to the Dialog's submit handler instead of showing a toast.
                if (_dialog == null)
                {
                    throw new InvalidOperationException("Ref to _dialog is required!");
                }

                if (_idpTenantId == null)
                {
                    throw new InvalidOperationException("IdPTenantId is required!");
                }

                if (_virtualTenantId == null)
                {
                    throw new InvalidOperationException("virtualTenantId is required!");
                }

                if (_groupName == null)
                {
                    throw new InvalidOperationException("groupName is required!");
                }
                
                try
                {
                    // An empty or null external id only shows an error toast; the dialog stays
                    // open and _errorOccurred is left unchanged.
                    if(!string.IsNullOrEmpty(_externalGroupId))
                    {
                        await _groupService!.CreateGroup(_groupName, _externalGroupId, _virtualTenantId.Value, _idpTenantId.Value, _isTenantAdministrator, _isTenantCoordinator, _isTenantHandler, _isReadOnly);
            
                        // The parent is notified before the dialog closes, so it can refresh its
                        // data while the dialog is still shown.
                        await OnSubmitCallBack.InvokeAsync();
                
                        _toast?.ShowSuccess("De groep is succesvol aan de tenant toegekend!", "Groep toegekend");
                
                        // Closing comes last, so a failure in the service or the callback leaves
                        // the dialog open.
                        await _dialog.Close();
                    }
                    else
                    {
                        _toast?.ShowError("De groepId was niet ingevuld!", "Groep toekennen mislukt.");
                    }

                }
                
                catch (Exception)
                {
                    // Any exception from CreateGroup, the parent callback or Close ends up here;
                    // the entered values are kept so the user can retry.
                    _errorOccurred = true;
                    _toast?.ShowError("Er is een fout opgetreden tijdens het toekennen van de Groep, probeer het opnieuw!",
                                      "Groep toekennen mislukt");
                }
    }

    /// <summary>
    /// Each checkbox handler stores only its own flag; the next render passes that flag back to the
    /// checkbox as its Value.
    /// </summary>
    private void AdminCheckboxChanged(bool e)
    {
        _isTenantAdministrator = e;
    }

    private void CoordinatorCheckboxChanged(bool e)
    {
        this._isTenantCoordinator = e;
    }
    
    private void HandlerCheckboxChanged(bool e)
    {
        this._isTenantHandler = e;
    }

    private void ReaderCheckboxChanged(bool e)
    {
        this._isReadOnly = e;
    }

    /// <summary>
    /// Resets every field, including the tenant ids and the error flag, before telling the parent
    /// that the dialog was closed.
    /// </summary>
    private async void CloseCallBackInternal()
    {
        _errorOccurred    = false;
        _virtualTenantId = null;
        _idpTenantId     = null;
        _groupName       = null;
        _externalGroupId = null;
        _isTenantAdministrator = false;
        _isTenantCoordinator   = false;
        _isTenantHandler       = false;
        _isReadOnly            = false;
        await CloseCallBack.InvokeAsync();
    }

    /// <summary>
    /// The sequence numbers are fixed constants that identify each frame when renders are compared,
    /// so each one must stay unique and must not change between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Common.Components.Dialog.Dialog>(0);
        builder.AddComponentParameter(1, "Title", "Groep toekennen aan tenant");
        // Creating the callback with this as receiver makes this component re-render after
        // UpdateAssignedGroups finishes.
        builder.AddComponentParameter(2, "OnSubmitCallBack", EventCallback.Factory.Create(this, UpdateAssignedGroups));
        builder.AddComponentParameter(3, "CloseCallBack", EventCallback.Factory.Create(this, CloseCallBackInternal));
        builder.AddComponentParameter(4, "IsVisible", IsVisible);
        // The fragment reads the fields each time it renders, so the inputs, checkboxes and alert
        // always show the current state.
        builder.AddAttribute(5, "BodyTemplate", (RenderFragment)(body =>
        {
            body.OpenElement(6, "div");
            body.AddAttribute(7, "class", "mb-3");
            body.AddMarkupContent(8, "<label for=\"workflowName\">Naam:</label>\r\n            ");
            body.OpenComponent<InputText>(9);
            body.AddComponentParameter(10, "id", "workflowName");
            body.AddComponentParameter(11, "class", "form-control");
            body.AddComponentParameter(12, "Value", _groupName);
            // ValueChanged writes the typed text back to the field, and InputText requires a
            // ValueExpression, so the lambda pointing at the same field must stay.
            body.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<string?>(this, value => { _groupName = value; }));
            body.AddComponentParameter(14, "ValueExpression", (Expression<Func<string?>>)(() => _groupName));
            body.CloseComponent();
            body.CloseElement();
            body.AddContent(15, " ");

            body.OpenElement(16, "div");
            body.AddAttribute(17, "class", "mb-3");
            body.AddMarkupContent(18, "<label for=\"workflowName\">GroupId:</label>\r\n            ");
            body.OpenComponent<InputText>(19);
            body.AddComponentParameter(20, "id", "workflowName");
            body.AddComponentParameter(21, "class", "form-control");
            body.AddComponentParameter(22, "Value", _externalGroupId);
            body.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string?>(this, value => { _externalGroupId = value; }));
            body.AddComponentParameter(24, "ValueExpression", (Expression<Func<string?>>)(() => _externalGroupId));
            body.CloseComponent();
            body.CloseElement();
            body.AddMarkupContent(25, "\r\n        ");

            // This wrapper holds the four checkbox rows and is closed after the reader row.
            body.OpenElement(26, "div");

            body.OpenElement(27, "div");
            body.AddAttribute(28, "class", "row mt-3 mb-4");
            body.OpenElement(29, "div");
            body.AddAttribute(30, "class", "col d-flex justify-content-start");
            body.OpenComponent<InputCheckbox>(31);
            body.AddComponentParameter(32, "class", "form-check-input");
            body.AddComponentParameter(33, "Value", _isTenantAdministrator);
            body.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<bool>(this, AdminCheckboxChanged));
            body.AddComponentParameter(35, "ValueExpression", (Expression<Func<bool>>)(() => _isTenantAdministrator));
            body.CloseComponent();
            body.AddMarkupContent(36, "\r\n                    ");
            body.AddMarkupContent(37, "<label for=\"Comment\">&ensp;Beheerder</label>");
            body.CloseElement();
            body.CloseElement();
            body.AddMarkupContent(38, "\r\n            ");

            body.OpenElement(39, "div");
            body.AddAttribute(40, "class", "row mt-3 mb-4");
            body.OpenElement(41, "div");
            body.AddAttribute(42, "class", "col d-flex justify-content-start");
            body.OpenComponent<InputCheckbox>(43);
            body.AddComponentParameter(44, "class", "form-check-input");
            body.AddComponentParameter(45, "Value", _isTenantCoordinator);
            body.AddComponentParameter(46, "ValueChanged", EventCallback.Factory.Create<bool>(this, CoordinatorCheckboxChanged));
            body.AddComponentParameter(47, "ValueExpression", (Expression<Func<bool>>)(() => _isTenantCoordinator));
            body.CloseComponent();
            body.AddMarkupContent(48, "\r\n                    ");
            body.AddMarkupContent(49, "<label for=\"Comment\">&ensp;Coördinator</label>");
            body.CloseElement();
            body.CloseElement();
            body.AddMarkupContent(50, "\r\n            ");

            body.OpenElement(51, "div");
            body.AddAttribute(52, "class", "row mt-3 mb-4");
            body.OpenElement(53, "div");
            body.AddAttribute(54, "class", "col d-flex justify-content-start");
            body.OpenComponent<InputCheckbox>(55);
            body.AddComponentParameter(56, "class", "form-check-input");
            body.AddComponentParameter(57, "Value", _isTenantHandler);
            body.AddComponentParameter(58, "ValueChanged", EventCallback.Factory.Create<bool>(this, HandlerCheckboxChanged));
            body.AddComponentParameter(59, "ValueExpression", (Expression<Func<bool>>)(() => _isTenantHandler));
            body.CloseComponent();
            body.AddMarkupContent(60, "\r\n                    ");
            body.AddMarkupContent(61, "<label for=\"Comment\">&ensp;Behandelaar</label>");
            body.CloseElement();
            body.CloseElement();
            body.AddMarkupContent(62, "\r\n\t\t\t");

            body.OpenElement(63, "div");
            body.AddAttribute(64, "class", "row mt-3 mb-4");
            body.OpenElement(65, "div");
            body.AddAttribute(66, "class", "col d-flex justify-content-start");
            body.OpenComponent<InputCheckbox>(67);
            body.AddComponentParameter(68, "class", "form-check-input");
            body.AddComponentParameter(69, "Value", _isReadOnly);
            body.AddComponentParameter(70, "ValueChanged", EventCallback.Factory.Create<bool>(this, ReaderCheckboxChanged));
            body.AddComponentParameter(71, "ValueExpression", (Expression<Func<bool>>)(() => _isReadOnly));
            body.CloseComponent();
            body.AddMarkupContent(72, "\r\n\t\t\t\t\t");
            body.AddMarkupContent(73, "<label for=\"Comment\">&ensp;Lezer</label>");
            body.CloseElement();
            body.CloseElement();

            body.CloseElement();

            // The alert appears only after a failed submit and stays until the dialog is closed.
            if (_errorOccurred)
            {
                body.AddMarkupContent(74, "<div class=\"alert alert-danger mt-3\" role=\"alert\">\r\n                An error occurred on the server while updating user.\r\n            </div>");
            }
        }));
        // The capture sits inside the Dialog component frame, before CloseComponent, so it
        // attaches to the Dialog instance.
        builder.AddComponentReferenceCapture(75, value => _dialog = (Common.Components.Dialog.Dialog)value);
        builder.CloseComponent();
        builder.AddMarkupContent(76, "\r\n");
        // The toast component renders as a sibling after the dialog, and its captured reference is
        // what the _toast calls use.
        builder.OpenComponent<RenviRo>(77);
        builder.AddComponentReferenceCapture(78, value => _toast = (RenviRo)value);
        builder.CloseComponent();
    }
}
