/*
 * Edits the name of one tenant in a dialog. A parent calls LoadTenant to fetch the tenant and fill
 * the text box, then shows the dialog through IsVisible. Submitting runs UpdateTenantName, which
 * validates the name, sends it with both the tenant id and its IdP tenant id, and closes the
 * dialog on success. Validation and server failures show inside the dialog body, while a 401 or
 * 403 during loading is reported through the toast component rendered beside the dialog. Closing
 * resets the form state and then notifies the parent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;
using Brateria.DossierManager.Portal.Core.Users.Services;

namespace Brateria.DossierManager.Portal.GlobalAdmin.Components;

public class EditTenantNameDialog : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public bool? IsVisible { get; set; }

    [Parameter]
    [EditorRequired]
    public EventCallback CloseCallBack { get; set; }

    private Dialog? _dialog;
    /// <summary>
    /// Has three states: null means not yet validated and adds no CSS class, true adds is-valid,
    /// and false adds is-invalid and shows the length message.
    /// </summary>
    private bool? _inputIsValid;
    private bool _errorOccurred;

    [Inject]
    private ITenantService _tenantService { get; set; } = null!;

    private Guid? _tenantId { get; set; }

    private Guid? _idpTenantId { get; set; }

    private string _currentTenantName = string.Empty;

    private RenviRo? _toast { get; set; }

    private async Task UpdateTenantName()
    {
        if (_dialog == null)
        {
            throw new InvalidOperationException("Ref to _dialog is required!");
        }

        if (_tenantId is null)
        {
            throw new InvalidOperationException("TenantId is required!");
        }

        // A name shorter than five characters, such as "Acme" (4), sets the invalid state and
        // returns before the try block, so the typed text is kept for correction; "Acme BV" (7)
        // passes.
        if (string.IsNullOrWhiteSpace(_currentTenantName) || _currentTenantName.Length < 5)
        {
            _inputIsValid = false;
            return;
        }

        _inputIsValid = true;
        try
        {
            // Checked inside the try, so a tenant whose IdP id was never loaded ends in the server
            // error alert rather than an unhandled exception.
            if (_idpTenantId is null)
            {
                throw new InvalidOperationException("Tenant is required!");
            }

            await _tenantService.UpdateTenantName(_tenantId.Value, _idpTenantId.Value, _currentTenantName);
            await _dialog.Close();
        }
        catch (Exception)
        {
            _errorOccurred = true;
        }
        finally
        {
            // Runs after every attempt that passed validation, whether it succeeded or failed, so
            // the text box is empty on the next render.
            _currentTenantName = string.Empty;
        }
    }

    /// <summary>
    /// Must complete before a submit, because UpdateTenantName needs both ids. A null tenant and
    /// any HTTP error other than 401/403 propagate to the caller. A null TenantName leaves the
    /// current text unchanged.
    /// </summary>
    public async Task LoadTenant(Guid tenantId)
    {
        _tenantId = tenantId;
        try
        {
            var tenant = await _tenantService.GetTenantById(_tenantId.Value);
            if (tenant is null)
            {
                throw new InvalidOperationException("Tenant is required!");
            }

            _idpTenantId = tenant.IdpTenantId;

            if (tenant.TenantName is not null)
            {
                _currentTenantName = tenant.TenantName;
            }
        }
        catch (HttpRequestException ex)
            when (ex.StatusCode == System.Net.HttpStatusCode.Unauthorized  // 401
                  || ex.StatusCode == System.Net.HttpStatusCode.Forbidden) // 403
        {
            _toast?.ShowWarning("U heeft niet de juiste rechten om de tenant van dit dossier op te halen.", "Onjuiste rechten.");
        }
    }

    private async void CloseCallBackInternal()
    {
        _inputIsValid = null;
        _errorOccurred = false;
        _tenantId = null;
        _currentTenantName = string.Empty;
        await CloseCallBack.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", "Tenant naam bewerken");
        builder.AddComponentParameter(2, "OnSubmitCallBack", EventCallback.Factory.Create(this, UpdateTenantName));
        builder.AddComponentParameter(3, "CloseCallBack", EventCallback.Factory.Create(this, CloseCallBackInternal));
        builder.AddComponentParameter(4, "IsVisible", IsVisible);
        builder.AddAttribute(5, "BodyTemplate", (RenderFragment)(body =>
        {
            body.AddMarkupContent(6, "<label for=\"TenantName\">Tenant naam</label>\r\n        ");
            body.OpenElement(7, "input");
            body.AddAttribute(8, "class", "form-control " + (_inputIsValid == true ? "is-valid" : _inputIsValid == false ? "is-invalid" : string.Empty));
            body.AddAttribute(9, "id", "TenantName");
            body.AddAttribute(10, "type", "text");
            // Together with the onchange binder and SetUpdatesAttributeName, this is the expanded
            // form of a two-way binding: _currentTenantName updates when the input commits its
            // change, not on each keystroke.
            body.AddAttribute(11, "value", BindConverter.FormatValue(_currentTenantName));
            body.AddAttribute(12, "onchange", EventCallback.Factory.CreateBinder(this, value => _currentTenantName = value, _currentTenantName));
            body.SetUpdatesAttributeName("value");
            body.CloseElement();
            if (_inputIsValid == false)
            {
                body.AddMarkupContent(13, "<div id=\"TenantNameError\" class=\"invalid-feedback\">\r\n                Tenant naam moet minimaal vijf karakters lang zijn.\r\n            </div>");
            }

            if (_errorOccurred)
            {
                body.AddMarkupContent(14, "<div class=\"alert alert-danger mt-3\" role=\"alert\">\r\n                An error occurred on the server while updating tenant.\r\n            </div>");
            }
        }));
        builder.AddComponentReferenceCapture(15, value => _dialog = (Dialog)value);
        builder.CloseComponent();
        builder.AddMarkupContent(16, "\r\n");
        builder.OpenComponent<RenviRo>(17);
        builder.AddComponentReferenceCapture(18, value => _toast = (RenviRo)value);
        builder.CloseComponent();
    }
}
