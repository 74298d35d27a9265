/*
 * Renames one existing subset. A parent first awaits LoadSubset, which stores the id and pre-fills
 * the current name from ISubsetService.GetSubsetById. UpdateSubsetName then validates the name,
 * saves it, notifies the parent and closes the Dialog. CloseCallBackInternal resets the validation
 * state, error flag, id and text before invoking the parent's close callback.
 */
using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Core.Subsets.Services;

namespace Brateria.DossierManager.Portal.Subsets.Components;

public partial class EditSubsetNameDialog
{
    private string _currentSubsetName = string.Empty;

    [Parameter] [EditorRequired] public bool? IsVisible { get; set; }
    [Parameter] [EditorRequired] public EventCallback OnSubmitCallBack { get; set; }
    [Parameter] [EditorRequired] public EventCallback CloseCallBack { get; set; }

    [Inject] private ISubsetService _subsetService { get; set; } = null!;

    private Dialog _dialog = null!;
    private Guid? _subsetId;
    private bool? _inputIsValid;
    private bool _errorOccurred;

    private async Task UpdateSubsetName()
    {
        if (_dialog is null)
        {
            throw new InvalidOperationException("Ref to _dialog is required!");
        }

        // Requires LoadSubset to have run first. Otherwise the method throws before any validation
        // or service call.
        if (!_subsetId.HasValue)
        {
            throw new InvalidOperationException("SubsetId is required!");
        }

        // Only a minimum of 5 characters is checked here, with no upper limit as in creation. For
        // example, "abc" or a whitespace-only name is rejected, while any name of 5 or more
        // characters goes to the service.
        if(string.IsNullOrWhiteSpace(_currentSubsetName) || _currentSubsetName.Length < 5)
        {
            _inputIsValid = false;
            return;
        }
        
        _inputIsValid = true;
        try
        {
            await _subsetService.UpdateSubsetName(_subsetId.Value, _currentSubsetName);

            await OnSubmitCallBack.InvokeAsync();
            await _dialog.Close();
        }
        catch(Exception e)
        {
            // A failed rename keeps the dialog open with the error flag set.
            _errorOccurred = true;
        }
        finally
        {
            // Cleared after every validated attempt, including a failed one, so the field is empty
            // after an error. A name rejected by validation stays, because that check returns
            // before the try block.
            _currentSubsetName = string.Empty;
        }
    }

    public async Task LoadSubset(Guid subsetId)
    {
        _subsetId = subsetId;

        var subset = await _subsetService.GetSubsetById(_subsetId.Value);

        if(subset is null)
        {
            throw new InvalidOperationException("Subset is required!");
        }

        // A null name on the subset leaves the field as it was, which is empty after a close.
        if (subset.SubsetName is not null)
        {
            _currentSubsetName = subset.SubsetName;
        }
    }

    private async void CloseCallBackInternal()
    {
        _inputIsValid = null;
        _errorOccurred = false;
        _subsetId = null;
        _currentSubsetName = string.Empty;
        await CloseCallBack.InvokeAsync();
    }
}
