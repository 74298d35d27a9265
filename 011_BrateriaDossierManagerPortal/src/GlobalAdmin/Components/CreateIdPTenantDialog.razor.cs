/*
 * Blazor dialog that registers an identity provider tenant from a name and a GUID typed by the
 * user, using the shared Dialog component. Submitting runs CreateTenant, which checks the name and
 * then the GUID, calls IIdPTenantService and closes the dialog on success. Exceptions from the
 * service are caught and shown as an alert. Closing clears the validation and error flags before
 * the parent's CloseCallBack runs; the input fields are cleared only after a submit attempt
 * reaches the service.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Core.Users.Services;

namespace Brateria.DossierManager.Portal.GlobalAdmin.Components;

/// <summary>
/// CreateIdPTenantDialog
/// </summary>
public class CreateIdPTenantDialog : ComponentBase
{
    [Parameter, EditorRequired]
    public bool? IsVisible { get; set; }
    
    [Parameter, EditorRequired]
    public EventCallback CloseCallBack { get; set; }

    /// <summary>
    /// Filled by the reference capture at the end of BuildRenderTree and null until the component
    /// has rendered.
    /// </summary>
    private Dialog? _dialog;
    
    [Inject] private IIdPTenantService _idPTenantService { get; init; } = null!;
    
    private string _newIdPTenantName = string.Empty;
    
    private string _newIdPTenantId = string.Empty;

    /// <summary>
    /// Tri-state flags: null means not yet checked, false shows is-invalid with its message, true
    /// shows is-valid.
    /// </summary>
    private bool? _inputNameIsValid = null;
    private bool? _inputIdIsValid = null;

    private bool _errorOccurred = false;
    
    private async Task CreateTenant()
    {
        if (_dialog == null)
        {
            throw new InvalidOperationException($"Ref to {nameof(_dialog)} is required!");
        }

        // The name must be non-blank and at least 5 characters, so "Acme" (4) fails. Returning
        // here skips the GUID check, so a bad ID is flagged only once the name passes.
        if (string.IsNullOrWhiteSpace(_newIdPTenantName) || _newIdPTenantName.Length < 5)
        {
            _inputNameIsValid = false;
            return;
        }

        // Any format Guid.TryParse accepts is allowed, such as the hyphenated form in the
        // placeholder; on failure the ID input is marked invalid.
        if (!Guid.TryParse(_newIdPTenantId, out var targetId))
        {
            _inputIdIsValid = false;
            return;
        }

        // Both flags become true only after both checks pass.
        _inputNameIsValid = true;
        _inputIdIsValid = true;
        try
        {
            await _idPTenantService.CreateIdPTenant(targetId, _newIdPTenantName);
            // Reached only when creation succeeds; an exception from the service leaves the dialog
            // open with the error alert.
            await _dialog.Close();
        }
        catch (Exception)
        {
            _errorOccurred = true;
        }
        finally
        {
            // Empties both inputs after success and after a caught error alike.
            _newIdPTenantName = string.Empty;
            _newIdPTenantId = string.Empty;
        }
    }

    /// <summary>
    /// Resets only the flags, so text left after a failed validation is still there the next time
    /// the dialog opens.
    /// </summary>
    private async Task CloseCallBackInternal()
    {
        _inputNameIsValid = null;
        _inputIdIsValid = null;
        _errorOccurred = false;
        await CloseCallBack.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", "Creëer een tenant");
        builder.AddComponentParameter(2, "OnSubmitCallBack", EventCallback.Factory.Create(this, CreateTenant));
        builder.AddComponentParameter(3, "CloseCallBack", EventCallback.Factory.Create(this, CloseCallBackInternal));
        builder.AddComponentParameter(4, "IsVisible", IsVisible);
        builder.AddComponentParameter(5, "BodyTemplate", (RenderFragment)(body =>
        {
            body.AddMarkupContent(6, "<label for=\"TenantName\">IdPTenant naam</label>\r\n        ");

            body.OpenElement(7, "input");
            body.AddAttribute(8, "class", "form-control " +
                (_inputNameIsValid == true ? "is-valid" : _inputNameIsValid == false ? "is-invalid" : string.Empty));
            body.AddAttribute(9, "id", "IdPTenantName");
            body.AddAttribute(10, "type", "text");
            body.AddAttribute(11, "placeholder", "Mijn idPTenant");
            body.AddAttribute(12, "value", BindConverter.FormatValue(_newIdPTenantName));
            // Updates on the change event, when the input loses focus, not on each keystroke.
            body.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, value => _newIdPTenantName = value, _newIdPTenantName));
            body.SetUpdatesAttributeName("value");
            body.CloseElement();

            body.AddMarkupContent(14, "\r\n\r\n        ");
            body.AddMarkupContent(15, "<label for=\"TenantId\">IdPTenantId</label>\r\n        ");

            body.OpenElement(16, "input");
            body.AddAttribute(17, "class", "form-control " +
                (_inputIdIsValid == true ? "is-valid" : _inputIdIsValid == false ? "is-invalid" : string.Empty));
            body.AddAttribute(18, "id", "IdPTenantName");
            body.AddAttribute(19, "type", "text");
            body.AddAttribute(20, "placeholder", "00000000-0000-0000-0000-000000000000");
            body.AddAttribute(21, "value", BindConverter.FormatValue(_newIdPTenantId));
            body.AddAttribute(22, "onchange", EventCallback.Factory.CreateBinder(this, value => _newIdPTenantId = value, _newIdPTenantId));
            body.SetUpdatesAttributeName("value");
            body.CloseElement();

            // Shows one message for each failed check; the alert below appears when the service
            // call threw.
            if (_inputNameIsValid == false)
            {
                body.AddMarkupContent(23, "<div id=\"TenantNameError\" class=\"invalid-feedback\">\r\n                Tenant naam moet minimaal vijf karakters lang zijn.\r\n            </div>");
            }

            if (_inputIdIsValid == false)
            {
                body.AddMarkupContent(24, "<div id=\"TenantNameError\" class=\"invalid-feedback\">\r\n                Vul een correcte Guid in.\r\n            </div>");
            }

            if (_errorOccurred)
            {
                body.AddMarkupContent(25, "<div class=\"alert alert-danger mt-3\" role=\"alert\">\r\n                An error occurred on the server while creating tenant.\r\n            </div>");
            }
        }));
        builder.AddComponentReferenceCapture(26, reference => _dialog = (Dialog)reference);
        builder.CloseComponent();
    }
}
