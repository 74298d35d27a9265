/*
 * Renders a confirm dialog that lets the user pick one tenant and switch their login account to
 * it. The caller first passes the choices and current tenant through LoadOptions. Selection
 * changes from the picker update both the list bound to the picker and the single option that is
 * submitted. On confirm, the chosen id goes to the user service; the dialog then closes and
 * OnSubmitCallBack fires. On failure, an alert appears in the body. Closing the dialog clears all
 * of this state and forwards CloseCallBack.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Common.Components.SelectControl;
using Brateria.DossierManager.Portal.Core.Users.Services;

namespace Brateria.DossierManager.Portal.Documents.Components;

public class SwitchTenantDialog : ComponentBase
{
    [Inject] private IUserService _userService { get; set; }
    [Parameter] public EventCallback OnSubmitCallBack { get; set; }
    [Parameter] public EventCallback CloseCallBack { get; set; }
    [Parameter] public bool? IsVisible { get; set; }

    /// <summary>
    /// Filled by the reference capture during rendering, so it is still null before the first
    /// render, and SwitchTenantAccount throws in that case.
    /// </summary>
    private Dialog _dialog;
    private ComponentLibrary.Components.RenviRo.RenviRo _toast { get; set; }
    private bool _errorOccurred;

    private Dictionary<Guid, string> _tenantOptions = new();
    private List<Guid> _selectedTenantIds = new List<Guid>();
    private bool? _isValid;
    /// <summary>
    /// Holds the key that is actually submitted. LoadOptions and OnTenantIdsChanged keep it in step
    /// with _selectedTenantIds.
    /// </summary>
    private SelectedOption<Guid> _selectedOption = new SelectedOption<Guid>();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", "Switch tenant");
        builder.AddComponentParameter(2, "OnSubmitCallBack", EventCallback.Factory.Create(this, new Func<Task>(SwitchTenantAccount)));
        builder.AddComponentParameter(3, "CloseCallBack", EventCallback.Factory.Create(this, new Action(CloseCallBackInternal)));
        builder.AddComponentParameter(4, "IsVisible", IsVisible);
        builder.AddComponentParameter(5, "DialogConfirmButtonText", "Switch");
        builder.AddComponentParameter(6, "ConfirmIconText", "arrow-left-right");
        builder.AddComponentParameter(7, "AllowBodyOverflow", true);
        // The body fragment is run again on every render, so it always shows the current options,
        // selection and error flag.
        builder.AddAttribute(8, "BodyTemplate", (RenderFragment)(body =>
        {
            body.AddMarkupContent(9, "<label class=\"mt-2\" for=\"Workflow\">Selecteer een tenant</label>");
            body.OpenComponent<ComponentLibrary.Components.EvviviaMultiSelect.EvviviaMultiSelect>(10);
            body.AddComponentParameter(11, "Options", _tenantOptions);
            body.AddComponentParameter(12, "SelectedValues", _selectedTenantIds);
            body.AddComponentParameter(13, "SelectedValuesChanged", EventCallback.Factory.Create<List<Guid>>(this, new Func<List<Guid>, Task>(OnTenantIdsChanged)));
            body.AddComponentParameter(14, "AllowMultiple", false);
            body.CloseComponent();
            // Stays visible after a failed switch until CloseCallBackInternal resets the flag.
            if (_errorOccurred)
            {
                body.AddMarkupContent(15, "<div class=\"alert alert-danger mt-3\" role=\"alert\">An error occurred on the server while switching tenants.</div>");
            }
        }));
        builder.AddComponentReferenceCapture(16, value => _dialog = (Dialog)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the lookup keyed by option key; ToDictionary throws on duplicate keys. When
    /// current.Key is null the picker starts empty, and for a key g the picker gets the one-element
    /// list [g].
    /// </summary>
    public Task LoadOptions(IReadOnlyCollection<SelectOption<Guid>> options, SelectedOption<Guid> current)
    {
        _tenantOptions = options.ToDictionary(o => o.Key, o => o.Value);
        _selectedTenantIds = current.Key == null
            ? new()
            : new() { current.Key.Value };
        _selectedOption = current;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only the first id is kept as the submitted choice: [a, b] gives Key a, and an empty list
    /// clears the choice.
    /// </summary>
    private Task OnTenantIdsChanged(List<Guid> ids)
    {
        _selectedTenantIds = ids;
        if (ids.Any()) {
            var firstId = ids.First();
            _selectedOption = new SelectedOption<Guid> { Key = firstId };
            _isValid = true;
        }
        else {
            _selectedOption = new SelectedOption<Guid>();
            _isValid = false;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Order matters: the dialog is checked first, and when no tenant is chosen the dialog closes
    /// without calling the service. Close and OnSubmitCallBack run only after the service call
    /// succeeds. The catch handles any exception, including one thrown by OnSubmitCallBack after
    /// the dialog has closed.
    /// </summary>
    private async Task SwitchTenantAccount()
    {
        if (_dialog == null)
        {
            throw new InvalidOperationException("Dialog ref required");
        }

        if (_selectedOption.Key is null)
        {
            _isValid = false;
            await _dialog.Close();
            return;
        }

        _isValid = true;
        
        try
        {
            await _userService!.SetUserLoginAccount(_selectedOption.Key!.Value);
            await _dialog.Close();

            await OnSubmitCallBack.InvokeAsync();
        }
        catch
        {
            _errorOccurred = true;
            _toast?.ShowError("Er is een fout opgetreden bij het switchen van tenants, probeer het opnieuw!",
                "Tenant switchen mislukt");
        }
    }

    /// <summary>
    /// Clears the option dictionary and selection list in place, so the picker stays empty until
    /// LoadOptions runs again.
    /// </summary>
    private async void CloseCallBackInternal()
    {
        _isValid = null;
        _errorOccurred = false;
        _tenantOptions.Clear();
        _selectedTenantIds.Clear();
        _selectedOption = new SelectedOption<Guid>();

        await CloseCallBack.InvokeAsync();
    }
}
