/*
 * Blazor dialog that creates a tenant under the identity provider tenant given by the IdPTenantId
 * parameter, using the shared Dialog component. Submitting runs CreateTenant, which checks the
 * name and calls ITenantService. It closes the dialog on success or shows an error alert when the
 * call throws. Closing resets the validation and error flags and then invokes the parent's
 * CloseCallBack.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Core.Users.Services;

namespace Brateria.DossierManager.Portal.GlobalAdmin.Components;

/// <summary>
/// CreateTenantDialog
/// </summary>
public class CreateTenantDialog : ComponentBase
{
    [Parameter, EditorRequired]
    public bool? IsVisible { get; set; }
    
    /// <summary>
    /// The parent must set this before submit; CreateTenant throws InvalidOperationException while
    /// it is null.
    /// </summary>
    [Parameter, EditorRequired]
    public Guid? IdPTenantId { get; set; }
    
    [Parameter, EditorRequired]
    public EventCallback CloseCallBack { get; set; }

    /// <summary>
    /// Set by the reference capture in BuildRenderTree, so it is null before the first render.
    /// </summary>
    private Dialog? _dialog;
    
    [Inject] private ITenantService _tenantService { get; init; } = null!;
    
    private string _newTenantName = string.Empty;

    private bool? _inputIsValid = null;

    private bool _errorOccurred = false;
    
    private async Task CreateTenant()
    {
        if (_dialog == null)
        {
            throw new InvalidOperationException($"Ref to {nameof(_dialog)} is required!");
        }
        if (!IdPTenantId.HasValue)
        {
            throw new InvalidOperationException($"Identity provider tenantId is required!");
        }

        // The name needs at least 5 characters and must not be blank; "Test" (4) fails and returns
        // before the try, keeping the typed text.
        if (string.IsNullOrWhiteSpace(_newTenantName) || _newTenantName.Length < 5)
        {
            _inputIsValid = false;
            return;
        }
        
        _inputIsValid = true;
        try
        {
            await _tenantService.CreateTenant(IdPTenantId.Value, _newTenantName);
            // Reached only after a successful create; on an exception the dialog stays open with
            // the error alert.
            await _dialog.Close();
        }
        catch (Exception)
        {
            _errorOccurred = true;
        }
        finally
        {
            // Empties the input after success and after a caught failure.
            _newTenantName = string.Empty;
        }
    }

    /// <summary>
    /// Does not clear _newTenantName, so text left after a failed validation reappears on the next
    /// opening.
    /// </summary>
    private async Task CloseCallBackInternal()
    {
        _inputIsValid = null;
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
            body.AddMarkupContent(6, "<label for=\"TenantName\">Tenant naam</label>\r\n        ");

            body.OpenElement(7, "input");
            // The class follows the tri-state _inputIsValid: no extra class before the first
            // submit, then is-invalid or is-valid.
            body.AddAttribute(8, "class", "form-control " +
                (_inputIsValid == true ? "is-valid" : _inputIsValid == false ? "is-invalid" : string.Empty));
            body.AddAttribute(9, "id", "TenantName");
            body.AddAttribute(10, "type", "text");
            body.AddAttribute(11, "placeholder", "Mijn tenant");
            body.AddAttribute(12, "value", BindConverter.FormatValue(_newTenantName));
            body.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, value => _newTenantName = value, _newTenantName));
            body.SetUpdatesAttributeName("value");
            body.CloseElement();

            if (_inputIsValid == false)
            {
                body.AddMarkupContent(14, "<div id=\"TenantNameError\" class=\"invalid-feedback\">\r\n                Tenant naam moet minimaal vijf karakters lang zijn.\r\n            </div>");
            }

            if (_errorOccurred)
            {
                body.AddMarkupContent(15, "<div class=\"alert alert-danger mt-3\" role=\"alert\">\r\n                An error occurred on the server while creating tenant.\r\n            </div>");
            }
        }));
        // Captures the Dialog instance so CreateTenant can close it.
        builder.AddComponentReferenceCapture(16, reference => _dialog = (Dialog)reference);
        builder.CloseComponent();
    }
}
