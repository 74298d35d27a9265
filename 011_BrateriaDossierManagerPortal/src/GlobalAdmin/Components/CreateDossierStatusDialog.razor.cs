/*
 * Blazor dialog that creates or edits a dossier status for a tenant. It wraps the shared Dialog
 * with a name input, an optional date switch, a colour select and a live preview label. Before
 * showing it, a caller invokes LoadTenant for a new status or LoadTenantWithValues for an existing
 * one; these set TenantId, the selected display type and the colour options, and a non-null
 * StatusId puts the dialog in update mode. On submit, CreateDossierStatus validates the name,
 * calls IDossierStatusService and closes the dialog. Closing resets all form state before
 * notifying the parent through CloseCallBack.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Common.Components.SelectControl;
using Brateria.DossierManager.Portal.Core.Dossiers.Services;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.DossierManager.Portal.Core.Extensions;
using Brateria.Settings.Contracts.V1.Masterdata.Enums;

// ReSharper disable InconsistentNaming

namespace Brateria.DossierManager.Portal.GlobalAdmin.Components;

/// <summary>
/// CreateDossierStatusDialog
/// </summary>
public class CreateDossierStatusDialog : ComponentBase
{
    [Parameter, EditorRequired]
    public bool? IsVisible { get; set; }
    
    /// <summary>
    /// Set by LoadTenant or LoadTenantWithValues rather than as a render parameter;
    /// CreateDossierStatus throws while it is null, and CloseCallBackInternal clears it again.
    /// </summary>
    public Guid? TenantId { get; set; }

    /// <summary>
    /// Null means create mode and a value means update mode; it picks the title, hides the date
    /// switch and routes submit to UpdateDossierUserStatus instead of CreateDossierUserStatus.
    /// </summary>
    public Guid? StatusId { get; set; }
    
    [Parameter, EditorRequired]
    public EventCallback CloseCallBack { get; set; }

    /// <summary>
    /// Filled by the component reference capture in BuildRenderTree, so it is null until the first
    /// render, and submitting before then throws.
    /// </summary>
    private Dialog? _dialog;
    
    [Inject] private IDossierStatusService _statusService { get; init; } = null!;
    
    private string _statusName = string.Empty;

    /// <summary>
    /// Its Key holds the integer value of a DossierStateDisplayTypes member and falls back to 1
    /// when unset, both on submit and in the preview.
    /// </summary>
    private SelectedOption<int> _displayType = new();

    /// <summary>
    /// Built from DossierStateDisplayTypes by the two Load methods and empty until one of them
    /// runs.
    /// </summary>
    private IReadOnlyCollection<SelectOption<int>> _possibleColours = new List<SelectOption<int>>();
    
    private bool? _inputIsValid = null;
    
    /// <summary>
    /// Tri-state: null adds no styling, false adds is-invalid and shows the length message, true
    /// adds is-valid.
    /// </summary>
    private bool? _inputNameIsValid = null;

    private bool _withDate = false;

    /// <summary>
    /// Set when the service call or closing throws; the server error alert shows until the dialog
    /// is closed.
    /// </summary>
    private bool _errorOccurred = false;
    /// <summary>
    /// Queues a re-render through InvokeAsync so it can be called from outside the renderer's
    /// context; the task is discarded, so the caller does not wait for the render.
    /// </summary>
    public void UpdateColour()
    {
        _ = InvokeAsync(StateHasChanged);
    }
    
    private async Task CreateDossierStatus()
    {
        if (_dialog == null)
        {
            throw new InvalidOperationException($"Ref to {nameof(_dialog)} is required!");
        }
        if (!TenantId.HasValue)
        {
            throw new InvalidOperationException($"{nameof(TenantId)} is required!");
        }

        // The name must be non-blank and 2 to 40 characters long; "A" (length 1) or "   " fails
        // and returns before the try, so the typed name stays for correction.
        if (string.IsNullOrWhiteSpace(_statusName) || 
            _statusName.Length < 2 ||
            _statusName.Length > 40)
        {
            _inputNameIsValid = false;
            return;
        }
        
        _inputIsValid = true;
        try
        {
            // A null Key becomes 1 before the cast, the same fallback the preview label uses.
            var displayType = (DisplayType)_displayType.Key.GetValueOrDefault(1);
            if (!StatusId.HasValue)
            {
                await _statusService.CreateDossierUserStatus(displayType, true, _withDate, _statusName, TenantId.Value);
            }
            else
            {
                await _statusService.UpdateDossierUserStatus(StatusId.Value, displayType, true, _withDate, _statusName, TenantId.Value);
            }
            // Reached only after the service call succeeds; when it throws, the catch below leaves
            // the dialog open with the error alert.
            await _dialog.Close();
        }
        catch (Exception)
        {
            _errorOccurred = true;
            return;
        }
        finally
        {
            // Runs after success and after a caught error, so the name input is emptied either
            // way.
            _statusName = string.Empty;
        }
    }

    public void LoadTenant(Guid tenantId)
    {
        TenantId = tenantId;
        // A new status starts with display type 1 selected.
        _displayType.Key = 1;
        // Each enum member becomes an option keyed by its integer value and labelled with its
        // colour attribute text.
        _possibleColours = Enum.GetValues<DossierStateDisplayTypes>().Select(e => new SelectOption<int>()
        {
            Key = (int)e,
            Value = e.GetColorAttribute().ToString()
        }).ToList();
    }
    
    /// <summary>
    /// Setting StatusId here changes the title, hides the date switch and sends the loaded values
    /// to UpdateDossierUserStatus on submit.
    /// </summary>
    public void LoadTenantWithValues(Guid tenantId, int displayType, string statusName, bool withDate, Guid statusId)
    {
        StatusId = statusId;
        TenantId = tenantId;
        _displayType.Key = displayType;
        _statusName = statusName;
        _withDate = withDate;
        _possibleColours = Enum.GetValues<DossierStateDisplayTypes>().Select(e => new SelectOption<int>()
        {
            Key = (int)e,
            Value = e.GetColorAttribute().ToString()
        }).ToList();
    }

    /// <summary>
    /// Clears every field and flag, including StatusId and TenantId, so the next Load call starts
    /// from a blank dialog, then notifies the parent.
    /// </summary>
    private async Task CloseCallBackInternal()
    {
        _displayType = new();
        StatusId = null;
        TenantId = null;
        _statusName = "";
        _inputIsValid = null;
        _errorOccurred = false;
        _inputNameIsValid = null;
        await CloseCallBack.InvokeAsync();
    }

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", !StatusId.HasValue ? "Creëer een dossier-status" : "Update dossier-status");
        builder.AddComponentParameter(2, "OnSubmitCallBack", EventCallback.Factory.Create(this, CreateDossierStatus));
        builder.AddComponentParameter(3, "CloseCallBack", EventCallback.Factory.Create(this, CloseCallBackInternal));
        builder.AddComponentParameter(4, "IsVisible", IsVisible);
        builder.AddComponentParameter(5, "BodyTemplate", (RenderFragment)(body =>
        {
            body.AddMarkupContent(6, "<label for=\"StatusName\">Status naam</label>\r\n\t\t");

            body.OpenElement(7, "input");
            body.AddAttribute(8, "maxlength", "40");
            body.AddAttribute(9, "class", "form-control " +
                (_inputNameIsValid == true ? "is-valid" : _inputNameIsValid == false ? "is-invalid" : string.Empty));
            body.AddAttribute(10, "type", "text");
            body.AddAttribute(11, "placeholder", "Status Naam");
            body.AddAttribute(12, "value", BindConverter.FormatValue(_statusName));
            // Binds on the change event, so _statusName updates when the input loses focus rather
            // than on each keystroke; SetUpdatesAttributeName marks value as the attribute this
            // event updates.
            body.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, value => _statusName = value, _statusName));
            body.SetUpdatesAttributeName("value");
            body.CloseElement();

            // The date switch appears only when creating; in update mode the _withDate from
            // LoadTenantWithValues is sent unchanged and a spacer is rendered instead.
            if (!StatusId.HasValue)
            {
                body.OpenElement(14, "div");
                body.AddAttribute(15, "class", "form-check form-switch mt-2");
                body.OpenElement(16, "input");
                body.AddAttribute(17, "class", "form-check-input");
                body.AddAttribute(18, "type", "checkbox");
                body.AddAttribute(19, "role", "switch");
                body.AddAttribute(20, "id", "includeAnnotation");
                body.AddAttribute(21, "checked", BindConverter.FormatValue(_withDate));
                body.AddAttribute(22, "onchange", EventCallback.Factory.CreateBinder(this, value => _withDate = value, _withDate));
                body.SetUpdatesAttributeName("checked");
                body.CloseElement();
                body.AddMarkupContent(23, "\r\n\t\t\t\t");
                body.AddMarkupContent(24, "<label class=\"form-check-label\" for=\"flexSwitchCheckChecked\">Met Datum</label>");
                body.CloseElement();
            }
            else
            {
                body.AddMarkupContent(25, "<div class=\"m-2\"></div>");
            }

            body.OpenComponent<SelectControl<int>>(26);
            body.AddComponentParameter(27, "IdName", "UserStatusKey");
            body.AddComponentParameter(29, "PossibleOptions", _possibleColours);
            body.AddComponentParameter(30, "SelectedOption", _displayType);
            // Storing the new selection through the event callback triggers a re-render, which
            // recolours the preview label.
            body.AddComponentParameter(31, "SelectedOptionChanged",
                EventCallback.Factory.Create<SelectedOption<int>>(this, value => _displayType = value));
            body.CloseComponent();

            body.AddMarkupContent(32, "\r\n        ");
            body.OpenElement(33, "div");
            body.AddAttribute(34, "class", "form-control-plaintext");
            body.OpenElement(35, "p");
            // The preview class comes from the colour attribute of the selected display type,
            // using 1 when no key is set.
            body.AddAttribute(36, "class", "mt-2 status-label " +
                ((DossierStateDisplayTypes)_displayType.Key.GetValueOrDefault(1)).GetColorAttribute() + " mb-0");
            body.AddContent(37, string.IsNullOrEmpty(_statusName) ? "Status Naam" : _statusName);
            body.CloseElement();
            body.CloseElement();

            if (_inputNameIsValid == false)
            {
                body.AddMarkupContent(38, "<div id=\"TenantNameError\" class=\"invalid-feedback\">\r\n                Status naam moet tussen de 2 en 40 karakters lang zijn.\r\n            </div>");
            }

            if (_errorOccurred)
            {
                body.AddMarkupContent(39, "<div class=\"alert alert-danger mt-3\" role=\"alert\">\r\n                An error occurred on the server while creating dossier status.\r\n            </div>");
            }
        }));
        // Captures the Dialog instance so CreateDossierStatus can close it.
        builder.AddComponentReferenceCapture(40, reference => _dialog = (Dialog)reference);
        builder.CloseComponent();
    }
}
