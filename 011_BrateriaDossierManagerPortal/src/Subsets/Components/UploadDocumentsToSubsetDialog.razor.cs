/*
 * Backs a dialog where the user picks one of a dossier's subsets and passes the chosen subset id
 * to the caller through OnSubmitCallBack. The caller fills the option list by calling
 * SetDossierId, or RefreshSubsets once DossierId is already set; both load the subsets from
 * SubsetService. A nested create-subset dialog can add a subset, and when it closes the list is
 * reloaded and a single newly added entry is preselected. Closing the dialog resets validation,
 * error and selection state before the caller is notified.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Common.Components.SelectControl;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaButton;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using Brateria.DossierManager.Portal.Core.Subsets.Services;
using Brateria.DossierManager.Portal.Core.Subsets.ViewModels;
using Brateria.DossierManager.Portal.Subsets.Components;

namespace Brateria.DossierManager.Portal.Subsets.Components;

public partial class UploadDocumentsToSubsetDialog
{
    /// <summary>
    /// Key holds the chosen subset id, and null means nothing is picked; it is cleared after every
    /// submit attempt and on close.
    /// </summary>
    private readonly SelectedOption<Guid> _selectedSubsetIdOption = new();
    private Common.Components.Dialog.Dialog? _dialog;
    /// <summary>
    /// null means not yet validated, false marks a missing or empty selection, and true follows a
    /// valid submit.
    /// </summary>
    private bool? _inputIsValid;
    private IReadOnlyCollection<SelectOption<Guid>> _possibleSubsets = new List<SelectOption<Guid>>();
    
    private bool _errorOccurred;
    
    /// <summary>
    /// Set to true to open the create-subset dialog and reset to null in CloseDialog.
    /// </summary>
    private bool? _showCreateSubsetDialog;
    
    private IReadOnlyCollection<SubsetListItemViewModel>? _subsets;

    /// <summary>
    /// This is an editor required parameter that is using by the caller of the Dialog to determine when to show the Dialog box.
    /// </summary>
    [Parameter, EditorRequired]
    public bool? IsVisible { get; set; }

    /// <summary>
    /// This is an editor required parameter that is used by the caller of the Dialog to process the actions of the Submit button
    /// </summary>
    [Parameter, EditorRequired]
    public EventCallback<Guid> OnSubmitCallBack { get; set; }

    /// <summary>
    /// This is an editor required parameter that is used by the caller of the Dialog to process the actions of the Close Button.
    /// </summary>
    [Parameter, EditorRequired]
    public EventCallback CloseCallBack { get; set; }

    [Inject]
    protected ISubsetService SubsetService { get; set; } = null!;
    
    [Parameter]
    public int? DossierId { get; set; }
    
    private async Task AddDocumentsToSubset()
    {
        if (_dialog is null)
        {
            throw new InvalidOperationException("Ref to _dialog is required!");
        }

        // Guid.Empty counts as no selection, so the method stops with _inputIsValid false and
        // never invokes the callback.
        if (_selectedSubsetIdOption.Key is null || _selectedSubsetIdOption.Key.Value == Guid.Empty)
        {
            _inputIsValid = false;
            return;
        }

        _inputIsValid = true;
        try
        {
            // If the callback throws, the dialog is not closed and _errorOccurred is set; the
            // finally block clears the selection in every case.
            await OnSubmitCallBack.InvokeAsync(_selectedSubsetIdOption.Key.Value);
            await _dialog.Close();
        }
        catch (Exception)
        {
            _errorOccurred = true;
        }
        finally
        {
            _selectedSubsetIdOption.Key = null;
        }
    }

    public async Task RefreshSubsets()
    {
        if (DossierId.HasValue)
        {
            await SetDossierId(DossierId.Value);
        }
    }

    public async Task SetDossierId(int dossierId)
    {
        DossierId = dossierId;
        // Replaces the options wholesale, and a null result from the service gives an empty list.
        _subsets = await SubsetService.GetSubsetsByDossierId(DossierId.Value);
        _possibleSubsets = _subsets?.Select(s => new SelectOption<Guid>
            { Key = s.Id, Value = s.SubsetName }).ToList() ?? new List<SelectOption<Guid>>();
    }

    private async void CloseCallBackInternal()
    {
        _inputIsValid = null;
        _errorOccurred = false;
        _selectedSubsetIdOption.Key = null;
        // The options are cleared as well, so SetDossierId must load them again before the dialog
        // is reused.
        _possibleSubsets = new List<SelectOption<Guid>>();
        await CloseCallBack.InvokeAsync();
    }
    
    private void ShowCreateSubsetDialog()
    {
        _inputIsValid = null;
        _showCreateSubsetDialog = true;
    }

    private async Task CreateSubsetDialogClosed()
    {
        // The reload below needs the dossier id.
        if (DossierId == null)
        {
            throw new InvalidOperationException("DossierId is required!");
        }
        
        var subsets = await SubsetService.GetSubsetsByDossierId(DossierId.Value);
        var possibleSubsets = subsets.Select(s => new SelectOption<Guid>
        {
            Key = s.Id,
            Value = s.SubsetName
        }).ToList();

        // Except compares entries with SelectOption's default equality. With 3 old options and 4
        // new ones, the single new entry becomes the selection; with zero or several new entries,
        // the selection is left unchanged.
        var addedSubsets = possibleSubsets.Except(_possibleSubsets).ToList();
        if (addedSubsets.Count == 1)
        {
            _selectedSubsetIdOption.Key = addedSubsets[0].Key;
        }

        _possibleSubsets = possibleSubsets;
    }

    private void CloseDialog()
    {
        // Drops the cached subsets and resets the create-subset flag to its initial null state.
        _subsets = null;
        _showCreateSubsetDialog = null;
    }
}
