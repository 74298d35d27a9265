/*
 * Adds a set of documents to one of a dossier's subsets through a modal dialog. A caller sets the
 * dossier id and then passes document ids to LoadDocuments, which fetches that dossier's subsets
 * as select options. Submitting checks the chosen subset, calls the subset service, notifies the
 * parent and closes the dialog, reporting the result through the optional toast. A nested
 * create-subset dialog reloads the options when it closes and preselects a newly added subset.
 * Closing clears all dialog state before invoking the parent's close callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;
using Brateria.DossierManager.Portal.Core.Documents.Services;
using Brateria.DossierManager.Portal.Core.Subsets.Services;
using Brateria.DossierManager.Portal.Common.Components.SelectControl;

namespace Brateria.DossierManager.Portal.Documents.Components;

public partial class AddDocumentsToSubsetDialog : ComponentBase
{
    private Dialog _dialog = null!;
    private IReadOnlyCollection<Guid>? _documentIdsToAddToSubset;
    /// <summary>
    /// Null means not yet validated, which is kept distinct from false so that no error shows
    /// before the first submit.
    /// </summary>
    private bool? _inputIsValid;
    private bool _errorOccurred;
    /// <summary>
    /// Null keeps the nested create-subset dialog hidden, and true shows it.
    /// </summary>
    private bool? _showCreateSubsetDialog;

    [Parameter]
    [EditorRequired]
    public bool? IsVisible { get; set; }

    [Parameter]
    [EditorRequired]
    public EventCallback OnSubmitCallBack { get; set; }

    [Parameter]
    [EditorRequired]
    public EventCallback CloseCallBack { get; set; }

    [Inject]
    protected IDocumentService DocumentService { get; set; } = null!;

    [Inject]
    protected ISubsetService SubsetService { get; set; } = null!;

    [Parameter]
    public int? DossierId { get; set; }

    [Parameter]
    [EditorRequired]
    public RenviRo? Toast { get; set; }

    private readonly SelectedOption<Guid> _selectedSubsetIdOption = new SelectedOption<Guid>();

    private IReadOnlyCollection<SelectOption<Guid>> _possibleSubsets = new List<SelectOption<Guid>>();

    private async Task AddDocumentsToSubset()
    {
        if (_dialog is null) { throw new InvalidOperationException("Ref to _dialog is required!"); }
        if (_documentIdsToAddToSubset is null) { throw new InvalidOperationException("DocumentIdsToAddToSubset is required!"); }

        // An unset key and Guid.Empty both count as no selection, so validation fails and the
        // method returns before the service is called.
        _inputIsValid = _selectedSubsetIdOption.Key is null || _selectedSubsetIdOption.Key == Guid.Empty ? false : true;
        if (_inputIsValid == false) { return; }

        try
        {
            await SubsetService.AddDocumentsToSubset(_selectedSubsetIdOption.Key!.Value, _documentIdsToAddToSubset);
            // The parent is notified before the dialog closes.
            await OnSubmitCallBack.InvokeAsync();
            await _dialog.Close();

            Toast?.ShowSuccess("Uw selectie is toegevoegd aan de subset.", "Toevoegen gelukt.");
        }
        catch (Exception)
        {
            _errorOccurred = true;
            Toast?.ShowError("Het toevoegen aan de subset is mislukt.", "Toevoegen mislukt.");
        }
        finally
        {
            // This runs after both success and failure, so a retry needs a fresh choice, while an
            // invalid submit returns earlier and keeps the selection.
            _selectedSubsetIdOption.Key = null;
        }
    }

    public async Task LoadDocuments(IReadOnlyCollection<Guid> documentIdsToAddToSubset)
    {
        // The ids are stored before the checks, so they stay set even if a check throws.
        _documentIdsToAddToSubset = documentIdsToAddToSubset;
        if (_dialog is null) { throw new InvalidOperationException("Ref to _dialog is required!"); }

        if (!DossierId.HasValue) { throw new InvalidOperationException("DossierId is required!"); }

        var subsets = await SubsetService.GetSubsetsByDossierId(DossierId.Value);
        _possibleSubsets = subsets.Select(s => new SelectOption<Guid>
        {
            Key = s.Id,
            Value = s.SubsetName
        }).ToList();
        // This method is called by the parent rather than by a component event, so the re-render
        // is requested explicitly.
        StateHasChanged();
    }

    public void SetDossierId(int dossierId)
    {
        DossierId = dossierId;
    }

    private async void CloseCallBackInternal()
    {
        _inputIsValid = null;
        _errorOccurred = false;
        _documentIdsToAddToSubset = null;
        _selectedSubsetIdOption.Key = null;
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
        if (!DossierId.HasValue) { throw new InvalidOperationException("DossierId is required!"); }

        var subsets = await SubsetService.GetSubsetsByDossierId(DossierId.Value);
        var newPossibleSubsets = subsets.Select(s => new SelectOption<Guid>
        {
            Key = s.Id,
            Value = s.SubsetName
        }).ToList();

        // Options that Except finds absent from the previous list count as new; only when exactly
        // one is found is it preselected, and otherwise the selection is left as it was.
        var diff = newPossibleSubsets.Except(_possibleSubsets).ToList();
        if (diff.Count == 1) { _selectedSubsetIdOption.Key = diff[0].Key; }

        _possibleSubsets = newPossibleSubsets;
        StateHasChanged();
    }

    private void CloseDialog()
    {
        // This only hides the nested dialog and does not reload the subsets.
        _showCreateSubsetDialog = null;
    }
}
