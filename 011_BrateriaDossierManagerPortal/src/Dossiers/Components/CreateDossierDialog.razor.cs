/*
 * Renders a dialog for creating a dossier, with the tree built by hand through RenderTreeBuilder
 * inside a Dialog component whose submit and close events call back into this class. The user
 * enters a dossier name and an applicant name, picks a deadline and an anonymize workflow, and can
 * switch on export to a second workflow. Nothing is validated until the first submit. From then on
 * the _inputValidated flag makes each keystroke re-run the check for that field. Each field keeps
 * its result in a tri-state bool? that drives both the Bootstrap is-valid/is-invalid classes and
 * the error messages. Both workflow lists stay empty until LoadWorkflows or LoadExportWorkflows
 * has run.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Common.Components.SelectControl;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaDatePicker;
using Brateria.DossierManager.Portal.Core.Dossiers.Services;
using Brateria.DossierManager.Portal.Core.Settings.Services;
namespace Brateria.DossierManager.Portal.Dossiers.Components;

public class CreateDossierDialog : ComponentBase
{
    /// <summary>
    /// Passed straight through to the Dialog, so visibility is decided by the parent.
    /// </summary>
    [Parameter, EditorRequired]
    public bool? IsVisible { get; set; }

    /// <summary>
    /// Invoked only from CloseCallBackInternal, after the dialog's own state has been cleared.
    /// </summary>
    [Parameter, EditorRequired]
    public EventCallback CloseCallBack { get; set; }

    /// <summary>
    /// Set by the reference capture in BuildRenderTree. It is null until the first render, and
    /// CreateDossier throws while it is null.
    /// </summary>
    private Dialog? _dialog;

    // Validation-statussen (true = geldig, false = ongeldig, null = nog niet gevalideerd)
    private bool? _inputIsValidDossierName;
    /// <summary>
    /// These sub-flags are independent, so more than one can be true at once and each shows its own
    /// message.
    /// </summary>
    private bool? _inputDossierNameTooShort;
    private bool? _inputDossierNameTooLong;
    private bool? _inputDossierNameInvalidCharacters;

    private bool? _inputIsValidApplicantName;
    private bool? _inputApplicantNameTooLong;

    /// <summary>
    /// Set only in CreateDossier. Changing the date does not re-validate it.
    /// </summary>
    private bool? _inputIsValidDeadline;

    /// <summary>
    /// Recomputed from _selectedWorkflow.Key by both name validators and by CreateDossier, so
    /// typing in either text field also refreshes the workflow error.
    /// </summary>
    private bool? _inputIsValidWorkflow;

    [Inject]
    private ISettingService _settingService { get; set; } = default!;

    [Inject]
    private IDossierService _dossierService { get; set; } = default!;

    private string _newDossierName = string.Empty;
    private string _newApplicantName = string.Empty;
    /// <summary>
    /// The default deadline is today plus 4 * 7 = 28 days. ResetDialog and the finally block in
    /// CreateDossier restore the same value.
    /// </summary>
    private DateOnly? _newDeadline = DateOnly.FromDateTime(DateTime.Today.AddDays(4 * 7));

    private bool _errorOccurred;

    /// <summary>
    /// While this is false, typing only stores the text, so an empty form does not turn red before
    /// the first submit.
    /// </summary>
    private bool _inputValidated = false;

    /// <summary>
    /// The selection is read only through Key. A null Key means nothing has been chosen.
    /// </summary>
    private SelectedOption<Guid> _selectedWorkflow = new();
    private IReadOnlyCollection<SelectOption<Guid>> _possibleWorkflows = new List<SelectOption<Guid>>();

    /// <summary>
    /// Bound to the export switch. It decides whether the export select is rendered and whether an
    /// export id is sent on submit.
    /// </summary>
    private bool _exportToWorkflow = false;

    private SelectedOption<Guid> _selectedExportWorkflow = new();

    private IReadOnlyCollection<SelectOption<Guid>> _possibleExportWorkflows = new List<SelectOption<Guid>>();

    /// <summary>
    /// Readonly and true, so the export select is always shown with the valid styling.
    /// </summary>
    private readonly bool? _inputIsValidExportWorkflow = true;


    /// <summary>
    /// Input is rejected if any of these characters appears anywhere in the dossier name.
    /// </summary>
    private static readonly char[] _forbiddenDossierNameChars = { '"', '*', ':', '<', '>', '?', '/', '\\', '|', '&' };


    private void ChangeDossierName(ChangeEventArgs e)
    {
        // A null event value becomes an empty string, so the validators can read Length without a
        // null check.
        _newDossierName = e.Value?.ToString() ?? "";

        if (_inputValidated)
        {
            ValidateDossierName();
        }
    }

    /// <summary>
    /// Gets a list of workflows to export an accepted dossier to.
    /// </summary>
    public async Task LoadExportWorkflows()
    {
        var workflows = await _settingService.GetExportWorkflowsAsync();

        _possibleExportWorkflows = workflows.Select(a => new SelectOption<Guid>
        {
            Key = a.Id,
            Value = a.Name
        }).ToList();
    }

    private void ValidateDossierName()
    {
        // All flags are cleared first so the result reflects only the current text. Any failing
        // check sets the overall flag to false, and the ??= at the end turns it true only if none
        // did.
        _inputIsValidDossierName = null;
        _inputDossierNameTooShort = null;
        _inputDossierNameTooLong = null;
        _inputDossierNameInvalidCharacters = null;

        _inputIsValidWorkflow = _selectedWorkflow.Key != null;

        // Examples: "ab" is too short, and "   " also counts as too short because it is whitespace
        // only, even though its length is 3.
        if (string.IsNullOrWhiteSpace(_newDossierName) || _newDossierName.Length < 3)
        {
            _inputIsValidDossierName = false;
            _inputDossierNameTooShort = true;
        }

        // For example, a 256-character name fails here.
        if (_newDossierName.Length > 255)
        {
            _inputIsValidDossierName = false;
            _inputDossierNameTooLong = true;
        }

        // The checks do not stop each other. A name of "<" is both too short and contains a
        // forbidden character, so both messages appear.
        if (_newDossierName.Any(c => _forbiddenDossierNameChars.Contains(c)))
        {
            _inputIsValidDossierName = false;
            _inputDossierNameInvalidCharacters = true;
        }

        // Set to valid if no errors dedected
        _inputIsValidDossierName ??= true;
    }

    private void ChangeApplicantName(ChangeEventArgs e)
    {
        _newApplicantName = e.Value?.ToString() ?? "";

        if (_inputValidated)
        {
            ValidateApplicantName();
        }
    }

    private void ValidateApplicantName()
    {
        _inputIsValidApplicantName = null;
        _inputApplicantNameTooLong = null;

        _inputIsValidWorkflow = _selectedWorkflow.Key != null;

        // An empty applicant name is accepted, because only the maximum length is checked.
        if (_newApplicantName.Length > 255)
        {
            _inputIsValidApplicantName = false;
            _inputApplicantNameTooLong = true;
        }

        // Set to valid if no errors dedected
        _inputIsValidApplicantName ??= true;
    }
    // Submit dossier and call close callback
    private async Task CreateDossier()
    {
        // This throws before any validation if the dialog has not rendered yet.
        if (_dialog == null)
        {
            throw new InvalidOperationException("Ref to _dialog is required!");
        }

        ValidateApplicantName();
        ValidateDossierName();
        // The flag is set after both validators have run, so from now on each keystroke
        // re-validates its field.
        _inputValidated = true;

        _inputIsValidWorkflow = _selectedWorkflow.Key.HasValue;

        // The deadline starts as invalid and becomes valid only if it is strictly after today. A
        // date equal to today stays invalid, while tomorrow passes.
        _inputIsValidDeadline = false;
        // The date picker can report null through BoundDateChanged. That case stops the submit and
        // shows the field error.
        if (_newDeadline is null)
        {
            // Leaving here skips the create call. The flags set above still show their errors on
            // the next render.
            return;
        }
        if (_newDeadline > DateOnly.FromDateTime(DateTime.Today))
        {
            _inputIsValidDeadline = true;
        }

        // A field passes when its flag is true or null. The workflow must also have a Key.
        if ((_inputIsValidDossierName is null || _inputIsValidDossierName is true)
            && (_inputIsValidApplicantName is null || _inputIsValidApplicantName is true)
            && (_inputIsValidDeadline is null || _inputIsValidDeadline is true)
            && (_selectedWorkflow.Key.HasValue && (_inputIsValidWorkflow is null || _inputIsValidWorkflow is true)))
        {
            try
            {
                if (_exportToWorkflow && _selectedExportWorkflow.Key.HasValue)
                {
                    // Passes the export workflow only when export is on and one was picked. Otherwise null is sent.
                    await _dossierService.CreateDossier(_newDossierName!, _newApplicantName, _newDeadline!.Value, _selectedWorkflow.Key!.Value, _selectedExportWorkflow.Key!.Value);
                }
                else
                {
                    await _dossierService.CreateDossier(_newDossierName!, _newApplicantName, _newDeadline!.Value, _selectedWorkflow.Key!.Value, null);
                }
                // The dialog closes only after the create call has returned. If it throws, the
                // dialog stays open and shows the error banner.
                await _dialog.Close();
            }
            catch (Exception)
            {
                // Any exception from the service or from Close is caught here and shown only
                // through _errorOccurred.
                _errorOccurred = true;
            }
            finally
            {
                // This runs after success and after failure alike. It empties both names and
                // restores the default deadline, but the workflow choices and validation flags are
                // kept.
                _newDossierName = string.Empty;
                _newApplicantName = string.Empty;
                _newDeadline = DateOnly.FromDateTime(DateTime.Today.AddDays(4 * 7));
            }
        }
    }

    /// <summary>
    /// Clears the flags, the error banner and the export switch, then resets the inputs, and only
    /// after that notifies the parent.
    /// </summary>
    private async Task CloseCallBackInternal()
    {
        _inputDossierNameTooShort = null;
        _inputDossierNameTooLong = null;
        _inputApplicantNameTooLong = null;
        _inputIsValidDossierName = null;
        _inputIsValidApplicantName = null;
        _inputIsValidDeadline = null;
        _inputIsValidWorkflow = null;
        _errorOccurred = false;
        _exportToWorkflow = false;
        ResetDialog();

        await CloseCallBack.InvokeAsync();
    }

    private void ResetDialog()
    {
        // Turning this off means a reopened dialog does not validate live until it is submitted
        // again.
        _inputValidated = false;

        _newDossierName = string.Empty;
        _newApplicantName = string.Empty;
        _newDeadline = DateOnly.FromDateTime(DateTime.Today.AddDays(4 * 7));

        // New SelectedOption instances give both selects an empty choice (a null Key).
        _selectedWorkflow = new SelectedOption<Guid>();
        _selectedExportWorkflow = new SelectedOption<Guid>();
    }

    /// <summary>
    /// Gets a list of all available workflows where documents can be anonymized through.
    /// </summary>
    public async Task LoadWorkflows()
    {
        // Loads the anonymize workflows, then the export workflows through LoadExportWorkflows.
        // Both lists are mapped from Id and Name into Key and Value.
        var workflows = await _settingService.GetAnonymizeWorkflowsAsync();

        await LoadExportWorkflows();

        _possibleWorkflows = workflows.Select(a => new SelectOption<Guid>
        {
            Key = a.Id,
            Value = a.Name
        }).ToList();
    }

    /// <summary>
    /// true gives "form-control is-valid", false gives "form-control is-invalid", and null gives
    /// "form-control " with a trailing space and no state class.
    /// </summary>
    private static string GetInputClass(bool? isValid)
    {
        if (isValid == true)
        {
            return "form-control is-valid";
        }

        return "form-control " + (isValid == false ? "is-invalid" : string.Empty);
    }

    /// <summary>
    /// The sequence numbers are fixed literals so Blazor's diff can match frames between renders.
    /// The body is handed to the Dialog as a RenderFragment, and the reference capture fills
    /// _dialog.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", "Creëer een dossier");
        // Dialog submit runs CreateDossier, and dialog close runs CloseCallBackInternal.
        builder.AddComponentParameter(2, "OnSubmitCallBack", EventCallback.Factory.Create(this, CreateDossier));
        builder.AddComponentParameter(3, "CloseCallBack", EventCallback.Factory.Create(this, CloseCallBackInternal));
        builder.AddComponentParameter(4, "IsVisible", IsVisible);
        builder.AddComponentParameter(5, "BodyTemplate", (RenderFragment)BuildDialogBody);
        builder.AddComponentReferenceCapture(83, value => _dialog = (Dialog)value);
        builder.CloseComponent();
    }

    private void BuildDialogBody(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(6, "<label class=\"mt-2\" for=\"DossierName\">Dossier naam</label>");
        builder.OpenElement(7, "input");
        builder.AddAttribute(8, "class", GetInputClass(_inputIsValidDossierName));
        builder.AddAttribute(9, "id", "DossierName");
        builder.AddAttribute(10, "type", "text");
        builder.AddAttribute(11, "placeholder", "Mijn dossier");
        builder.AddAttribute(12, "value", _newDossierName);
        // oninput fires on every keystroke, so once _inputValidated is true the message updates
        // while the user types.
        builder.AddAttribute(13, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, ChangeDossierName));
        builder.CloseElement();

        // Each message needs both the overall false flag and its own sub-flag.
        if (_inputIsValidDossierName == false && _inputDossierNameTooShort == true)
        {
            builder.AddMarkupContent(14, "<div id=\"DossierNameError\" class=\"invalid-feedback\">Dossiernaam moet minimaal drie karakters lang zijn.</div>");
        }

        if (_inputIsValidDossierName == false && _inputDossierNameTooLong == true)
        {
            builder.AddMarkupContent(15, "<div id=\"DossierNameError\" class=\"invalid-feedback\">Uw invoer overschrijdt het maximale aantal toegestane tekens. Gelieve uw tekst in te korten tot maximaal 255 tekens.</div>");
        }

        if (_inputIsValidDossierName == false && _inputDossierNameInvalidCharacters == true)
        {
            builder.AddMarkupContent(16, "<div id=\"DossierNameError\" class=\"invalid-feedback\">Dossiernaam mag geen speciale characters bevatten.</div>");
        }

        builder.AddMarkupContent(17, "<label class=\"mt-2\" for=\"ApplicantName\">Naam verzoeker</label>");
        builder.OpenElement(18, "input");
        builder.AddAttribute(19, "class", GetInputClass(_inputIsValidApplicantName));
        builder.AddAttribute(20, "id", "ApplicantName");
        builder.AddAttribute(21, "type", "text");
        builder.AddAttribute(22, "placeholder", "Mijn verzoeker");
        builder.AddAttribute(23, "value", _newApplicantName);
        builder.AddAttribute(24, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, ChangeApplicantName));
        builder.CloseElement();

        if (_inputIsValidApplicantName == false && _inputApplicantNameTooLong == true)
        {
            builder.AddMarkupContent(25, "<div id=\"ApplicantNameError\" class=\"invalid-feedback\">Uw invoer overschrijdt het maximale aantal toegestane tekens. Gelieve uw tekst in te korten tot maximaal 255 tekens.</div>");
        }

        builder.OpenElement(26, "label");
        builder.AddAttribute(27, "class", "mt-2 d-block");
        builder.AddAttribute(28, "for", "Deadline");
        builder.AddContent(29, "Verzoek verloopt op ");
        builder.OpenElement(30, "i");
        builder.AddAttribute(31, "class", "bi bi-info-circle");
        builder.AddAttribute(32, "data-bs-toggle", "tooltip");
        builder.AddAttribute(33, "data-bs-placement", "top");
        builder.AddAttribute(34, "data-bs-title", "De datum moet in de toekomst liggen");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(36, "div");
        builder.OpenComponent<EvviviaDatePicker>(37);
        builder.AddComponentParameter(38, "BoundDate", _newDeadline);
        // Stores the picked date, including null, without validating it. The check happens only on
        // submit.
        builder.AddComponentParameter(39, "BoundDateChanged", EventCallback.Factory.Create<DateOnly?>(this, value => { _newDeadline = value; }));
        builder.CloseComponent();
        builder.CloseElement();

        // This can appear only after a submit, because only CreateDossier sets the deadline flag.
        if (_inputIsValidDeadline == false)
        {
            builder.AddMarkupContent(40, "<div id=\"DeadlineError\" class=\"invalid-feedback\">Verzoek verloopt op moet in de toekomst liggen.</div>");
        }

        builder.OpenElement(41, "label");
        builder.AddAttribute(42, "class", "mt-2");
        builder.AddAttribute(43, "for", "Workflow");
        builder.AddContent(44, "Selecteer een proces ");
        builder.OpenElement(45, "i");
        builder.AddAttribute(46, "class", "bi bi-info-circle");
        builder.AddAttribute(47, "data-bs-toggle", "tooltip");
        builder.AddAttribute(48, "data-bs-placement", "top");
        builder.AddAttribute(49, "data-bs-title", "Het selecteren van een proces is verplicht");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<SelectControl<Guid>>(51);
        builder.AddComponentParameter(52, "IdName", "Workflow");
        // A null IsValid, before the first submit, leaves the select without a valid or invalid
        // state.
        builder.AddComponentParameter(53, "IsValid", _inputIsValidWorkflow);
        builder.AddComponentParameter(54, "PossibleOptions", _possibleWorkflows);
        builder.AddComponentParameter(55, "SelectedOption", _selectedWorkflow);
        builder.CloseComponent();

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "form-check form-switch mt-2");
        builder.OpenElement(59, "input");
        builder.AddAttribute(60, "class", "form-check-input");
        builder.AddAttribute(61, "type", "checkbox");
        builder.AddAttribute(62, "role", "switch");
        builder.AddAttribute(63, "id", "includeAnnotation");
        // FormatValue, CreateBinder and SetUpdatesAttributeName together form the standard two-way
        // binding for the checked attribute, which keeps _exportToWorkflow in step with the
        // switch.
        builder.AddAttribute(64, "checked", BindConverter.FormatValue(_exportToWorkflow));
        builder.AddAttribute(65, "onchange", EventCallback.Factory.CreateBinder(this, value => { _exportToWorkflow = value; }, _exportToWorkflow));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.OpenElement(67, "label");
        builder.AddAttribute(68, "class", "form-check-label");
        builder.AddAttribute(69, "for", "flexSwitchCheckChecked");
        builder.AddContent(70, "Exporteer naar workflow ");
        builder.OpenElement(71, "i");
        builder.AddAttribute(72, "class", "bi bi-info-circle");
        builder.AddAttribute(73, "data-bs-toggle", "tooltip");
        builder.AddAttribute(74, "data-bs-placement", "top");
        builder.AddAttribute(75, "data-bs-title", "Middels deze optie wordt het dossier geexporteerd via een workflow");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Hiding the picker does not clear _selectedExportWorkflow, but an earlier choice is only
        // sent on submit while the switch is on.
        if (_exportToWorkflow)
        {
            builder.AddMarkupContent(76, "<label for=\"UserStatusKey\">Selecteer workflow:</label>");
            builder.OpenComponent<SelectControl<Guid>>(77);
            builder.AddComponentParameter(78, "IdName", "Workflow");
            builder.AddComponentParameter(79, "IsValid", _inputIsValidExportWorkflow);
            builder.AddComponentParameter(80, "PossibleOptions", _possibleExportWorkflows);
            builder.AddComponentParameter(81, "SelectedOption", _selectedExportWorkflow);
            builder.CloseComponent();
        }

        // The banner stays until CloseCallBackInternal resets _errorOccurred.
        if (_errorOccurred)
        {
            builder.AddMarkupContent(82, "<div class=\"alert alert-danger mt-3\" role=\"alert\">An error occurred on the server while creating dossier.</div>");
        }
    }
}
