/*
 * Edits the comment of one existing subset. A parent first awaits LoadSubset, which stores the id
 * and pre-fills the text from ISubsetService.GetSubsetById. UpdateComment then saves the text,
 * notifies the parent and closes the Dialog. CloseCallBackInternal clears the id, the text and the
 * error flag.
 */
using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Core.Subsets.Services;

namespace Brateria.DossierManager.Portal.Subsets.Components;

public partial class EditCommentDialog
{
    private string _currentComment = string.Empty;

    [Parameter] [EditorRequired] public bool? IsVisible { get; set; }
    [Parameter] [EditorRequired] public EventCallback OnSubmitCallBack { get; set; }
    [Parameter] [EditorRequired] public EventCallback CloseCallBack { get; set; }

    [Inject] private ISubsetService _subsetService { get; set; } = null!;

    private Dialog _dialog = null!;
    private Guid? _subsetId;
    private bool _errorOccurred;

    private async Task UpdateComment()
    {
        if (_dialog is null)
        {
            throw new InvalidOperationException("Ref to _dialog is required!");
        }

        // UpdateComment only works after LoadSubset has set the id. Without it, the method throws
        // before calling the service.
        if (!_subsetId.HasValue)
        {
            throw new InvalidOperationException("SubsetId is required!");
        }

        try
        {
            await _subsetService.UpdateComment(_subsetId.Value, _currentComment);

            await OnSubmitCallBack.InvokeAsync();
            await _dialog.Close();
        }
        catch(Exception e)
        {
            // On failure the dialog stays open with the error flag set.
            _errorOccurred = true;
        }
        finally
        {
            // Cleared only when no error occurred, so after an error the field keeps the typed
            // note.
            if (!_errorOccurred)
            {
                _currentComment = string.Empty;
            }
        }
    }

    public async Task LoadSubset(Guid subsetId)
    {
        // The id is stored before the lookup, so it stays set even when GetSubsetById returns null
        // and this method throws.
        _subsetId = subsetId;

        var subset = await _subsetService.GetSubsetById(_subsetId.Value);

        if(subset is null)
        {
            throw new InvalidOperationException("Subset is required!");
        }

        // A null comment on the subset leaves the current text untouched, so it keeps its existing
        // value, which is empty after a close.
        if (subset.Comment is not null)
        {
            _currentComment = subset.Comment;
        }
    }

    private async void CloseCallBackInternal()
    {
        _errorOccurred = false;
        _subsetId = null;
        _currentComment = string.Empty;
        await CloseCallBack.InvokeAsync();
    }
}
