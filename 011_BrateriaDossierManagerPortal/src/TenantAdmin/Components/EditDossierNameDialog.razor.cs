/*
 * Renders a Dialog whose body holds a single name input, an inline validation message and a
 * server-error alert. The opener calls LoadDossier to set the dossier id and prefill the name
 * before showing it. Submitting runs ValidateInput and, only if the name passes, saves it through
 * IDossierService and closes the Dialog. After the first validation every keystroke re-validates.
 * Closing clears all state so the next dossier starts empty.
 */
using System.Net;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Common.Toast;
using Brateria.DossierManager.Portal.Core.Dossiers.Services;

namespace Brateria.DossierManager.Portal.TenantAdmin.Components;

/// <summary>
/// Renames the dossier the dialog service holds; opened through DialogService.EditDossierName,
/// which calls LoadDossier first. The name follows the rules of the create dossier dialog.
/// </summary>
public class EditDossierNameDialog : ComponentBase
{
    /// <summary>
    /// A name containing any one of these fails validation, for example "Plan A/B" because of the
    /// slash.
    /// </summary>
    private static readonly char[] ForbiddenDossierNameChars = { '"', '*', ':', '<', '>', '?', '/', '\\', '|', '&' };

    /// <summary>
    /// Set by the reference capture in BuildRenderTree and used to close the dialog after a
    /// successful save.
    /// </summary>
    private Dialog _dialog = default!;
    /// <summary>
    /// Null means not yet validated, which renders no state class. True or false gives is-valid or
    /// is-invalid.
    /// </summary>
    private bool? _inputIsValid;
    /// <summary>
    /// Stays false until the first submit, so the user is not warned while typing a first name.
    /// Afterwards ChangeInput re-validates on every keystroke.
    /// </summary>
    private bool _inputValidated;
    /// <summary>
    /// Shows the server-error alert in the body until the dialog is closed.
    /// </summary>
    private bool _errorOccurred;
    private string _validationErrorMessage = string.Empty;

    [Parameter, EditorRequired]
    public bool? IsVisible { get; set; }

    [Parameter, EditorRequired]
    public EventCallback CloseCallBack { get; set; }

    [Inject]
    private IDossierService _dossierService { get; set; } = default!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    [Inject]
    private ToastService _toastService { get; set; } = default!;

    private int? _dossierId { get; set; }

    private string _currentDossierName = string.Empty;

    private string ValidationCssClass => _inputIsValid switch
    {
        true => "is-valid",
        false => "is-invalid",
        null => string.Empty
    };

    /// <summary>
    /// Wired to oninput, so it runs on every keystroke. A null value becomes an empty name.
    /// </summary>
    private void ChangeInput(ChangeEventArgs e)
    {
        _currentDossierName = e.Value?.ToString() ?? "";

        if (_inputValidated)
        {
            ValidateInput();
        }
    }

    /// <summary>
    /// Checks run in order and the first failure sets the message. "ab" fails on length, and "   "
    /// fails the blank test before length is checked.
    /// </summary>
    private void ValidateInput()
    {
        _inputValidated = true;

        if (string.IsNullOrWhiteSpace(_currentDossierName) || _currentDossierName.Length < 3)
        {
            _inputIsValid = false;
            _validationErrorMessage = "Dossiernaam moet minimaal drie karakters lang zijn.";
            return;
        }

        // 255 characters is still accepted; 256 is rejected.
        if (_currentDossierName.Length > 255)
        {
            _inputIsValid = false;
            _validationErrorMessage = "Uw invoer overschrijdt het maximale aantal toegestane tekens. Gelieve uw tekst in te korten tot maximaal 255 tekens.";
            return;
        }

        if (_currentDossierName.Any(c => ForbiddenDossierNameChars.Contains(c)))
        {
            _inputIsValid = false;
            _validationErrorMessage = "Dossiernaam mag geen speciale characters bevatten.";
            return;
        }

        _inputIsValid = true;
    }

    /// <summary>
    /// Runs as the Dialog's submit callback.
    /// </summary>
    private async Task UpdateDossierName()
    {
        if (_dialog == null)
        {
            throw new InvalidOperationException("Ref to _dialog is required!");
        }

        if (_dossierId == null)
        {
            throw new InvalidOperationException("DossierId is required!");
        }

        // Validates again on submit, because ChangeInput only validates after the first submit.
        ValidateInput();
        if (_inputIsValid != true)
        {
            return;
        }

        try
        {
            await _dossierService.UpdateDossierName(_dossierId.Value, _currentDossierName);
            // Close is reached only after the save returns. A failed save leaves the dialog open
            // with the error alert.
            await _dialog.Close();
        }
        catch (Exception)
        {
            // Any exception, including HTTP failures, is shown as the generic alert rather than
            // rethrown.
            _errorOccurred = true;
        }
    }

    /// <summary>
    /// Loads the dossier's current name into the input. Returns false on an HTTP failure; on a 403
    /// it also shows a toast and navigates to the base URI.
    /// </summary>
    public async Task<bool> LoadDossier(int dossierId)
    {
        try
        {
            // The id is stored before the fetch, so it is kept even when loading fails.
            _dossierId = dossierId;
            var dossier = await _dossierService.GetDossierById(_dossierId.Value);

            if (dossier == null)
            {
                // This exception is not an HttpRequestException, so it passes the catch below and
                // reaches the caller.
                throw new InvalidOperationException("Dossier is required!");
            }

            _currentDossierName = dossier.DossierName ?? string.Empty;

            return true;
        }
        catch (HttpRequestException e)
        {
            if (e.StatusCode == HttpStatusCode.Forbidden)
            {
                _toastService?.OpenWarningToast(
                    "Er zijn mogelijk meerdere omgevingen actief. Sluit deze eerst en probeer het daarna opnieuw.",
                    "Je kunt dit dossier nu niet openen. ");
                // Navigates back to the start page after the warning toast.
                NavigationManager.NavigateTo(NavigationManager.BaseUri, forceLoad: false);
            }

            return false;
        }
    }

    /// <summary>
    /// Takes the Action form that EventCallback.Factory.Create needs in BuildRenderTree. It clears
    /// every field so the next LoadDossier starts empty, then tells the parent.
    /// </summary>
    private async void CloseCallBackInternal()
    {
        _inputIsValid = null;
        _errorOccurred = false;
        _dossierId = null;
        _currentDossierName = string.Empty;
        _inputValidated = false;
        await CloseCallBack.InvokeAsync();
    }

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor can match elements between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddAttribute(1, "Title", "Dossiernaam bewerken");
        builder.AddAttribute(2, "OnSubmitCallBack", EventCallback.Factory.Create(this, new Func<Task>(UpdateDossierName)));
        builder.AddAttribute(3, "CloseCallBack", EventCallback.Factory.Create(this, new Action(CloseCallBackInternal)));
        builder.AddAttribute(4, "IsVisible", IsVisible);
        builder.AddAttribute(5, "BodyTemplate", (RenderFragment)BuildBody);
        // The captured Dialog is what UpdateDossierName closes.
        builder.AddComponentReferenceCapture(6, component => _dialog = (Dialog)component);
        builder.CloseComponent();
    }

    private void BuildBody(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<label for=\"DossierName\">Dossiernaam</label>");

        builder.OpenElement(1, "input");
        builder.AddAttribute(2, "class", "form-control " + ValidationCssClass);
        builder.AddAttribute(3, "id", "DossierName");
        builder.AddAttribute(4, "type", "text");
        // The value is written one way. Edits come back only through the oninput handler, which
        // updates _currentDossierName.
        builder.AddAttribute(5, "value", _currentDossierName);
        builder.AddAttribute(6, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, ChangeInput));
        builder.CloseElement();

        // The message shows only after a failed validation, not while the state is still null.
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
