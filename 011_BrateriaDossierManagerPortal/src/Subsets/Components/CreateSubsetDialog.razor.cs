/*
 * Collects a name for a new subset and creates it under the dossier given by DossierId.
 * CreateSubset checks the name length, calls ISubsetService.CreateSubset, notifies the parent
 * through OnSubmitCallBack and closes the referenced Dialog. The nullable flags drive the
 * validation and error display. CloseCallBackInternal resets them before the parent's close
 * callback runs.
 */
using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Core.Subsets.Services;

namespace Brateria.DossierManager.Portal.Subsets.Components;

public partial class CreateSubsetDialog
{
    private string _newSubsetName = string.Empty;

    [Parameter] [EditorRequired] public bool? IsVisible { get; set; }
    [Parameter] [EditorRequired] public int? DossierId { get; set; }
    [Parameter] [EditorRequired] public EventCallback CloseCallBack { get; set; }
    [Parameter] [EditorRequired] public EventCallback OnSubmitCallBack { get; set; }

    [Inject] private ISubsetService _subsetService { get; init; } = null!;

    private Dialog _dialog = null!;
    private bool? _inputIsValid;
    private bool? _inputTooShort;
    private bool? _inputTooLong;
    private bool _errorOccurred;

    private async Task CreateSubset()
    {
        if (_dialog is null)
        {
            throw new InvalidOperationException("Ref to _dialog is required!");
        }

        if (!DossierId.HasValue)
        {
            throw new InvalidOperationException("DossierId is required!");
        }

        // Both length flags are cleared first, so a message from an earlier attempt does not stay
        // visible.
        _inputTooShort = null;
        _inputTooLong = null;

        // Names must be 5 to 255 characters long, and whitespace-only names are rejected. For
        // example, "abcd" (4 characters) sets too-short, a 256-character name sets too-long, and
        // neither reaches the service.
        if(string.IsNullOrWhiteSpace(_newSubsetName) || _newSubsetName.Length < 5)
        {
            _inputIsValid = false;
            _inputTooShort = true;
            return;
        }
        if(_newSubsetName.Length > 255)
        {
            _inputIsValid = false;
            _inputTooLong = true;
            return;
        }

        _inputIsValid = true;
        try
        {
            await _subsetService.CreateSubset(DossierId.Value, _newSubsetName);

            await OnSubmitCallBack.InvokeAsync();
            await _dialog.Close();
        }
        catch(Exception e)
        {
            // A failed create leaves the dialog open with the error flag set.
            _errorOccurred = true;
        }
        finally
        {
            // The typed name is cleared after every attempt that passed validation, whether
            // creation succeeded or failed. A name rejected by validation stays in place, because
            // those checks return before the try block.
            _newSubsetName = string.Empty;
        }
    }

    private async Task CloseCallBackInternal()
    {
        _inputIsValid = null;
        _inputTooLong = null;
        _inputTooShort = null;
        _errorOccurred = false;

        await CloseCallBack.InvokeAsync();
    }
}
