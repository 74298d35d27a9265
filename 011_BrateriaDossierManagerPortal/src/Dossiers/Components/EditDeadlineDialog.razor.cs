/*
 * Lets a user change a dossier's deadline in a modal Dialog, using the same flow as the
 * applicant-name dialog. The parent calls LoadDossier first to store the id and replace the 28-day
 * default with the stored deadline. Submit runs UpdateDeadline, which requires a date after today,
 * saves it and closes the Dialog. Closing resets the state and then invokes the parent's callback.
 */
using System.Globalization;
using System.Net;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Common.Toast;
using Brateria.DossierManager.Portal.Core.Dossiers.Services;
using Brateria.DossierManager.Portal.Extensions;

namespace Brateria.DossierManager.Portal.Dossiers.Components;

public partial class EditDeadlineDialog : ComponentBase
{
    private Dialog _dialog = default!;
    /// <summary>
    /// Null until the first submit, so the field shows no validation styling before then.
    /// </summary>
    private bool? _inputIsValid;
    private bool _errorOccurred;

    [Parameter, EditorRequired]
    public bool? IsVisible { get; set; }

    [Parameter, EditorRequired]
    public EventCallback CloseCallBack { get; set; }

    [Inject]
    private IDossierService _dossierService { get; set; } = default!;

    /// <summary>
    /// Set by LoadDossier and cleared on close; UpdateDeadline throws while it is null.
    /// </summary>
    private int? _dossierId { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    [Inject]
    private ToastService _toastService { get; set; } = default!;

    // Initial value is 28 days from today
    private DateOnly _currentDeadline = DateOnly.FromDateTime(DateTime.Today.AddDays(28));

    private string ValidationCssClass => _inputIsValid switch
    {
        true => "is-valid",
        false => "is-invalid",
        null => string.Empty
    };

    private async Task UpdateDeadline()
    {
        if (_dialog == null)
        {
            throw new InvalidOperationException("Ref to _dialog is required!");
        }

        if (_dossierId == null)
        {
            throw new InvalidOperationException("DossierId is required!");
        }

        // A deadline of today or earlier is rejected, and a deadline of tomorrow passes; this
        // matches the min attribute in BuildBody, which the browser alone does not enforce.
        if (_currentDeadline <= DateOnly.FromDateTime(DateTime.Today))
        {
            _inputIsValid = false;
            return;
        }

        _inputIsValid = true;
        try
        {
            await _dossierService.UpdateDeadline(_dossierId.Value, _currentDeadline);
            // Closes only after a successful save; on failure the Dialog stays open with the error
            // alert.
            await _dialog.Close();
        }
        catch (Exception)
        {
            _errorOccurred = true;
        }
        finally
        {
            // Runs after both success and failure, so after a failed save the input shows today,
            // which the check above rejects until a later date is chosen.
            _currentDeadline = DateOnly.FromDateTime(DateTime.Today);
        }
    }

    /// <summary>
    /// Returns true once loaded and false on an HttpRequestException; a 403 also shows a warning
    /// toast and navigates to the base URI. A null dossier throws an InvalidOperationException,
    /// which is not caught here.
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

            _currentDeadline = dossier.Deadline;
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
    /// Async void because it is wired as an Action; the fields are reset before the parent is
    /// notified.
    /// </summary>
    private async void CloseCallBackInternal()
    {
        // Reset
        _inputIsValid = null;
        _errorOccurred = false;
        _dossierId = null;
        _currentDeadline = DateOnly.FromDateTime(DateTime.Today);
        await CloseCallBack.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddAttribute(1, "Title", "Verzoek verloopt op bewerken");
        builder.AddAttribute(2, "OnSubmitCallBack", EventCallback.Factory.Create(this, new Func<Task>(UpdateDeadline)));
        builder.AddAttribute(3, "CloseCallBack", EventCallback.Factory.Create(this, new Action(CloseCallBackInternal)));
        builder.AddAttribute(4, "IsVisible", IsVisible);
        builder.AddAttribute(5, "BodyTemplate", (RenderFragment)BuildBody);
        builder.AddComponentReferenceCapture(6, component => _dialog = (Dialog)component);
        builder.CloseComponent();
    }

    private void BuildBody(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<label for=\"Deadline\">Verzoek verloopt op</label>");

        builder.OpenElement(1, "input");
        builder.AddAttribute(2, "class", "form-control " + ValidationCssClass);
        builder.AddAttribute(3, "id", "Deadline");
        builder.AddAttribute(4, "type", "date");
        // Tomorrow in sortable form, so the date picker offers no day that the submit check would
        // reject.
        builder.AddAttribute(5, "min", DateTime.Today.AddDays(1).ToSortableDateString());
        // HTML date inputs exchange values as yyyy-MM-dd, so the value is formatted with the
        // invariant culture to match.
        builder.AddAttribute(6, "value", BindConverter.FormatValue(_currentDeadline, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        // The binder parses the changed value back with the same format and culture and stores it
        // in _currentDeadline.
        builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this,
            (DateOnly value) => _currentDeadline = value, _currentDeadline, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        // Marks value as the attribute this change event updates, so the renderer keeps the input
        // and the field in sync.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        if (_inputIsValid == false)
        {
            builder.AddMarkupContent(8,
                "<div id=\"DeadlineError\" class=\"invalid-feedback\">Verzoek verloopt op moet in de toekomst liggen.</div>");
        }

        if (_errorOccurred)
        {
            builder.AddMarkupContent(9,
                "<div class=\"alert alert-danger mt-3\" role=\"alert\">An error occurred on the server while updating dossier.</div>");
        }
    }
}
