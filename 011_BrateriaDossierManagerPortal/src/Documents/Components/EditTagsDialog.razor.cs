/*
 * Dialog code-behind for editing a document's tags. LoadDocument fetches the document and the tags
 * used across its dossier, then builds a checkbox map plus the list of selected tags.
 * CheckboxClicked and AddTagToLists keep the two in step as the user works. UpdateTags sends the
 * non-blank selected tags to the document service and reports the result with a toast. DossierId
 * must be set before LoadDocument, and LoadDocument must run before a save. CloseCallBackInternal
 * empties all working state before notifying the parent.
 */
using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using Brateria.DossierManager.Portal.Core.Documents.Services;
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;

namespace Brateria.DossierManager.Portal.Documents.Components;

public partial class EditTagsDialog : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public bool? IsVisible { get; set; } = default!;
    [Parameter]
    [EditorRequired]
    public int? DossierId { get; set; } = default!;
    [Parameter]
    [EditorRequired]
    public EventCallback CloseCallBack { get; set; } = default!;
    [Parameter]
    [EditorRequired]
    public EventCallback OnSubmitCallBack { get; set; } = default!;
    
    [Inject]
    protected IDocumentService DocumentService { get; set; } = default!;
    
    // Private properties
    private Guid? _documentId { get; set; } = null;
    private DocumentViewModel? _document { get; set; } = null;
    
    private Dialog? _dialog = default!;
    /// <summary>
    /// Maps every tag shown as a checkbox to whether it is ticked. The keys drive what is
    /// displayed, while _newTags is what gets saved.
    /// </summary>
    private Dictionary<string, bool> _displayTags = new();
    /// <summary>
    /// Holds the selected tags in the order they were picked, kept free of duplicates by
    /// CheckboxClicked and AddTagToLists.
    /// </summary>
    private List<string> _newTags = new();
    private string _extraTag = string.Empty;
    private bool _errorOccurred;
    private int tagCounter = 0;
    private RenviRo? _toast { get; set; } = default!;

    // Tags can only be changed under these conditions
    private static readonly List<DocumentState> _tagStates = new()
    {
    };

    private async Task UpdateTags()
    {
        if (_dialog == null)
        {
            throw new InvalidOperationException("Ref to _dialog is required!");
        }
        
        if (_documentId is null)
        {
            throw new InvalidOperationException("DocumentId is required!");
        }

        if (_document == null)
        {
            throw new InvalidOperationException("Document is required!");
        }

        try
        {
            // Blank entries are dropped so only real tags reach the service.
            var tagsToUse = _newTags.Where(tag => !string.IsNullOrWhiteSpace(tag)).ToArray();
            if (_tagStates.Contains(_document.State))
            {
                await DocumentService.UpdateTags(_documentId.Value, tagsToUse);
                await OnSubmitCallBack.InvokeAsync();
                
                // show toast
                if (_toast == null) 
                { 
                    // This is thrown inside the try, so it lands in the catch below after the
                    // service call has already succeeded, and the attempt is marked as an error.
                    throw new InvalidOperationException("Ref to toast is required!");
                }

                _toast.ShowSuccess(
                    text: "Het updaten van de tags is gelukt.",
                    title: "Tags updaten gelukt.");
            }
            else
            {
                _toast?.ShowError(
                    text: "Het updaten van de tags is mislukt.",
                    title: "Tags updaten mislukt.");
            }
            
            // The dialog closes in both branches, so it does not stay open when the state check
            // refuses the update.
            await _dialog.Close();
        }
        catch (Exception)
        {
            _toast?.ShowError(
                text: "Het updaten van de tags is mislukt.",
                title: "Tags updaten mislukt.");
            _errorOccurred = true;
        }
        finally
        {
            // Both collections are emptied only when no error occurred, so a retry after a failed
            // save sends the chosen tags again.
            if (!_errorOccurred)
            {
                _displayTags = new();
                _newTags = new();
            }
        }
    }

    private void CheckboxClicked(string tag, ChangeEventArgs args) 
    {
        // A ticked box adds the tag once. An unticked box or a missing value removes it, which
        // does nothing if the tag was not selected.
        if(args.Value != null && (bool)args.Value)
        {
            if(!_newTags.Contains(tag))
            {
                _newTags.Add(tag);
            }
        }
        else
        {
            _newTags.Remove(tag);
        }
    }

    public async Task LoadDocument(Guid documentId)
    {
        // Set private parameters
        _documentId = documentId;
        
        var doc = await DocumentService.GetDocumentById(_documentId.Value);
        _document = doc ??
                    throw new InvalidOperationException("Document is required!");

        if (!DossierId.HasValue)
        {
            throw new InvalidOperationException("DossierId is required!");
        }
        var allUsedTags = await DocumentService.GetUsedTagsByDossierId(DossierId.Value);

        // The document's own tags start ticked and selected.
        if (_document.Tags != null)
        {
            // make a dictionary to bind all values to
            _displayTags = _document.Tags.ToDictionary(
                t => t,
                t => true);

            _newTags = _document.Tags.ToList();
        }

        if (allUsedTags is not null && allUsedTags.Length > 0)
        {
            foreach (var tag in allUsedTags)
            {
                // TryAdd keeps existing entries, so a tag already on the document stays ticked.
                // For document tags [A] and dossier tags [A, B], the map becomes A ticked and B
                // unticked.
                _displayTags.TryAdd(tag, false);
            }
        }
    }
    
    private async void CloseCallBackInternal()
    {
        // First reset all the params
        _errorOccurred = false;
        _documentId = default!;
        _displayTags = new();
        _newTags = new();
        _extraTag = string.Empty;
        
        // Then invoke EventCallback to make sure all the private params are reset before it even gets closed.
        await CloseCallBack.InvokeAsync();
    }
    
    private Task AddTagToLists()
    {
        // The typed tag is trimmed before the duplicate check, so "  C " is added as C, ticked and
        // selected. Nothing is added if C is already shown, even when its box is unticked.
        if (!string.IsNullOrWhiteSpace(_extraTag) && !_displayTags.ContainsKey(_extraTag.Trim()))
        {
            var tag = _extraTag.Trim();
            _displayTags.Add(tag, true);
            _newTags.Add(tag);
        }

        // The input is cleared whether or not a tag was added.
        _extraTag = string.Empty;
        return Task.CompletedTask;
    }
}
