/*
 * Backs a dialog for editing the tags of one subset. LoadSubset must run first: it stores the
 * subset id, loads the subset's tags and every tag used in the dossier, and fills _displayTags
 * (checked when the subset already has the tag) and _newTags (the subset's current tags).
 * CheckboxClicked and AddTagToLists then change _newTags, and UpdateTags sends it to the service
 * before calling the submit callback and closing the dialog. CloseCallBackInternal clears all
 * dialog state before invoking the close callback.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using Brateria.DossierManager.Portal.Core.Subsets.Services;
using Brateria.DossierManager.Portal.Core.Subsets.ViewModels;

namespace Brateria.DossierManager.Portal.Subsets.Components;

public partial class EditTagsDialog
{
    [Parameter, EditorRequired]
    public bool? IsVisible { get; set; }

    [Parameter, EditorRequired]
    public int? DossierId { get; set; }

    [Parameter, EditorRequired]
    public EventCallback OnSubmitCallBack { get; set; }

    [Parameter, EditorRequired]
    public EventCallback CloseCallBack { get; set; }

    [Inject]
    private ISubsetService _subsetService { get; set; } = null!;

    private Common.Components.Dialog.Dialog _dialog = null!;

    /// <summary>
    /// Maps each tag shown as a checkbox to whether it starts checked; the keys are unique, so a
    /// tag both on the subset and used elsewhere in the dossier appears once.
    /// </summary>
    private Dictionary<string, bool> _displayTags = [];
    /// <summary>
    /// The tags sent on save; CheckboxClicked only adds a tag that is not already present, so it
    /// holds no duplicates.
    /// </summary>
    private List<string> _newTags = [];
    private string _extraTag = string.Empty;
    private bool _errorOccurred;

    private Guid? _subsetId { get; set; }

    private async Task UpdateTags()
    {
        if (_dialog is null)
        {
            throw new InvalidOperationException("Ref to _dialog is required!");
        }

        if (_subsetId.HasValue is false)
        {
            throw new InvalidOperationException("SubsetId is required!");
        }

        try
        {
            // The callback and the dialog close run only after the service call returns without
            // throwing.
            await _subsetService.UpdateTags(_subsetId.Value, _newTags.ToArray());
            await OnSubmitCallBack.InvokeAsync();
            await _dialog.Close();
        }
        catch (Exception)
        {
            _errorOccurred = true;
        }
        finally
        {
            // Both lists are cleared only when no error occurred, so a retry after a failed save
            // sends the chosen tags again.
            if (!_errorOccurred)
            {
                _displayTags = [];
                _newTags = [];
            }
        }
    }

    private void CheckboxClicked(string tag, ChangeEventArgs args)
    {
        // A null value counts as unchecked; removing a tag that is not in the list leaves the list
        // unchanged.
        if (args.Value is not null && (bool)args.Value)
        {
            if (_newTags.Contains(tag) is false)
            {
                _newTags.Add(tag);
            }
        }
        else
        {
            _newTags.Remove(tag);
        }
    }

    public async Task LoadSubset(Guid subsetId)
    {
        _subsetId = subsetId;

        var subset = await _subsetService.GetSubsetById(_subsetId.Value);

        if (subset is null)
        {
            throw new InvalidOperationException("Subset is required!");
        }

        if (DossierId.HasValue is false)
        {
            throw new InvalidOperationException("DossierId is required!");
        }

        var allUsedTags = await _subsetService.GetUsedTagsByDossierId(DossierId.Value);

        // When the subset has no tags, both collections keep their earlier contents, which are
        // empty after a close.
        if (subset.Tags is not null)
        {
            _displayTags = subset.Tags.ToDictionary(t => t, _ => true);
            _newTags = subset.Tags.ToList();
        }

        if (allUsedTags is not null && allUsedTags.Length > 0)
        {
            foreach (var usedTag in allUsedTags)
            {
                // TryAdd keeps the checked state of tags already on the subset, e.g. subset tags
                // [A, B] and dossier tags [B, C] give A and B checked and C unchecked.
                _displayTags.TryAdd(usedTag, false);
            }
        }
    }

    /// <summary>
    /// Declared async void, so callers cannot await it; all state is cleared before the close
    /// callback runs.
    /// </summary>
    private async void CloseCallBackInternal()
    {
        _errorOccurred = false;
        _subsetId = null;
        _displayTags = [];
        _newTags = [];
        _extraTag = String.Empty;
        await CloseCallBack.InvokeAsync();
    }

    private Task AddTagToLists()
    {
        // Trims the input, so "  urgent " is added as "urgent". A tag already displayed is not
        // added again, even when its checkbox is unchecked. The input box is emptied in every
        // case.
        var tag = _extraTag?.Trim();

        if (!string.IsNullOrWhiteSpace(tag) && !_displayTags.ContainsKey(tag))
        {
            _displayTags.Add(tag, true);
            _newTags.Add(tag);
        }

        _extraTag = string.Empty;
        return Task.CompletedTask;
    }

    private int tagCounter;
}
