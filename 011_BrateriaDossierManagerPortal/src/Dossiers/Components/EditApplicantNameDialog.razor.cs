/*
 * Lets a user edit a dossier's applicant name in a modal Dialog. The parent must call LoadDossier
 * first, which stores the dossier id and prefills the input from the dossier service. The Dialog's
 * submit runs UpdateApplicantName, which validates, saves through the service and closes the
 * Dialog on success. Closing runs CloseCallBackInternal, which resets all state before notifying
 * the parent, so each opening starts empty. Validation first runs on submit; after that, every
 * keystroke revalidates.
 */
using System.Net;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Common.Toast;
using Brateria.DossierManager.Portal.Core.Dossiers.Services;

namespace Brateria.DossierManager.Portal.Dossiers.Components;

public partial class EditApplicantNameDialog : ComponentBase
{
    private Dialog _dialog = default!;
    /// <summary>
    /// Null means not yet validated and yields no CSS class; true and false map to is-valid and
    /// is-invalid through ValidationCssClass.
    /// </summary>
    private bool? _inputIsValid;
    /// <summary>
    /// Stays false until the first ValidateInput call, so the field is not flagged while the user
    /// is still typing before the first submit.
    /// </summary>
    private bool _inputValidated;
    private bool _errorOccurred;
    private string _validationErrorMessage = default!;

    [Parameter, EditorRequired]
    public bool? IsVisible { get; set; }

    [Parameter, EditorRequired]
    public EventCallback CloseCallBack { get; set; }

    [Inject]
    private IDossierService _dossierService { get; set; } = default!;

    /// <summary>
    /// Set by LoadDossier and cleared on close; UpdateApplicantName throws while it is null, so
    /// LoadDossier must run before a submit.
    /// </summary>
    private int? _dossierId { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    [Inject]
    private ToastService _toastService { get; set; } = default!;

    private string _currentApplicantName = string.Empty;

    private string ValidationCssClass => _inputIsValid switch
    {
        true => "is-valid",
        false => "is-invalid",
        null => string.Empty
    };

    private void ChangeInput(ChangeEventArgs e)
    {
        // A null event value becomes an empty string, which passes validation because only the
        // length is checked.
        _currentApplicantName = e.Value?.ToString() ?? "";

        if (_inputValidated)
        {
            ValidateInput();
        }
    }

    private void ValidateInput()
    {
        _inputValidated = true;

        // A 255-character name passes; a 256-character name fails and shows the message below.
        if (_currentApplicantName.Length > 255)
        {
            _inputIsValid = false;
            _validationErrorMessage = "Uw invoer overschrijdt het maximale aantal toegestane tekens. Gelieve uw tekst in te korten tot maximaal 255 tekens.";
            return;
        }

        _inputIsValid = true;
    }

    private async Task UpdateApplicantName()
    {
        if (_dialog == null)
        {
            throw new InvalidOperationException("Ref to _dialog is required!");
        }

        if (_dossierId == null)
        {
            throw new InvalidOperationException("DossierId is required!");
        }

        // Runs whether or not the user typed, so an unchanged prefilled name is checked as well.
        ValidateInput();
        if (_inputIsValid != true)
        {
            return;
        }

        try
        {
            await _dossierService.UpdateApplicantName(_dossierId.Value, _currentApplicantName);
            // Reached only when the save succeeds; if the service throws, the Dialog stays open
            // and shows the error alert.
            await _dialog.Close();
        }
        catch (Exception)
        {
            _errorOccurred = true;
        }
        finally
        {
            // The name is cleared only when no error occurred, so after a failed save the input
            // keeps the typed text.
            if (!_errorOccurred)
            {
                _currentApplicantName = string.Empty;
            }
        }
    }

    /// <summary>
    /// Returns true once the dossier is loaded, and false on an HttpRequestException; a 403 also
    /// shows a warning toast and navigates to the base URI. A null dossier raises an
    /// InvalidOperationException that is not caught here and reaches the caller. A null applicant
    /// name leaves the current input value unchanged.
    /// </summary>
    public async Task<bool> LoadDossier(int dossierId)
    {
        try
        {
            _dossierId = dossierId;
            var dossier = await _dossierService.GetDossierById(_dossierId.Value);

            if (dossier == null)
            {
                throw new InvalidOperationException("Dossier is required!");
            }

            if (dossier.ApplicantName != null)
            {
                _currentApplicantName = dossier.ApplicantName;
            }

            return true;
        }
        catch (HttpRequestException e)
        {
            if (e.StatusCode == HttpStatusCode.Forbidden)
            {
                _toastService?.OpenWarningToast(
                    "Er zijn mogelijk meerdere omgevingen actief. Sluit deze eerst en probeer het daarna opnieuw.",
                    "Je kunt dit dossier nu niet openen. ");
                NavigationManager.NavigateTo(NavigationManager.BaseUri, forceLoad: false);
            }

            return false;
        }
    }

    /// <summary>
    /// Declared async void because it is wired as an Action; state is cleared before the parent
    /// callback so the next opening shows no stale value or error.
    /// </summary>
    private async void CloseCallBackInternal()
    {
        // Reset
        _inputIsValid = null;
        _errorOccurred = false;
        _dossierId = null;
        _currentApplicantName = string.Empty;
        _inputValidated = false;
        await CloseCallBack.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddAttribute(1, "Title", "Verzoeker naam bewerken");
        builder.AddAttribute(2, "OnSubmitCallBack", EventCallback.Factory.Create(this, new Func<Task>(UpdateApplicantName)));
        builder.AddAttribute(3, "CloseCallBack", EventCallback.Factory.Create(this, new Action(CloseCallBackInternal)));
        builder.AddAttribute(4, "IsVisible", IsVisible);
        builder.AddAttribute(5, "BodyTemplate", (RenderFragment)BuildBody);
        // Captures the Dialog instance so UpdateApplicantName can close it; the reference is set
        // only after the first render.
        builder.AddComponentReferenceCapture(6, component => _dialog = (Dialog)component);
        builder.CloseComponent();
    }

    private void BuildBody(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<label for=\"ApplicantName\">Verzoeker naam</label>");

        builder.OpenElement(1, "input");
        builder.AddAttribute(2, "class", "form-control " + ValidationCssClass);
        builder.AddAttribute(3, "id", "ApplicantName");
        builder.AddAttribute(4, "type", "text");
        builder.AddAttribute(5, "value", _currentApplicantName);
        // Uses oninput rather than onchange, so the stored name and any revalidation follow every
        // keystroke.
        builder.AddAttribute(6, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, ChangeInput));
        builder.CloseElement();

        if (_inputIsValid == false)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "id", "DossierNameError");
            builder.AddAttribute(9, "class", "invalid-feedback");
            builder.AddContent(10, _validationErrorMessage);
            builder.CloseElement();
        }

        if (_errorOccurred)
        {
            builder.AddMarkupContent(11,
                "<div class=\"alert alert-danger mt-3\" role=\"alert\">An error occurred on the server while updating dossier.</div>");
        }
    }
}
