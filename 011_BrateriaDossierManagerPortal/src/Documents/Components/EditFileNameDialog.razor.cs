/*
 * Dialog code-behind that renames a document's file. LoadDocument fetches the document by id and
 * prefills the current name. UpdateFileName validates the typed name and, if it passes, sends it
 * to the document service, notifies the parent and closes the dialog. CloseCallBackInternal resets
 * the dialog state before telling the parent. LoadDocument must run before a save, because the
 * save throws when no document id is set.
 */
using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Core.Documents.Services;

namespace Brateria.DossierManager.Portal.Documents.Components;

public partial class EditFileNameDialog : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public bool? IsVisible { get; set; } = default!;
    [Parameter]
    [EditorRequired]
    public EventCallback OnSubmitCallBack { get; set; } = default!;
    [Parameter]
    [EditorRequired]
    public EventCallback CloseCallBack { get; set; } = default!;
    [Inject]
    protected IDocumentService DocumentService { get; set; } = default!;
    
    // Private properties
    private Guid? _documentId { get; set; } = null;
    
    private Dialog? _dialog = default!;
    private string _currentFileName = string.Empty;
    /// <summary>
    /// Null until a save is attempted and again after closing, false when the last attempt failed
    /// validation, and true when it passed.
    /// </summary>
    private bool? _inputIsValid;
    private bool _errorOccurred;

    private async Task UpdateFileName()
    {
        if (_dialog == null)
        {
            throw new InvalidOperationException("Ref to _dialog is required!");
        }
        
        if (_documentId is null)
        {
            throw new InvalidOperationException("DocumentId is required!");
        }

        // Validate input before doing update call.
        if (string.IsNullOrWhiteSpace(_currentFileName) 
            || _currentFileName.Length < 5 || _currentFileName.Length > 150
            || _currentFileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            // Rejects blank names, names under 5 or over 150 characters, and names containing a
            // character the platform forbids in file names. For example, "a.pdf" (5 characters)
            // passes the length check while "doc" fails, and any name with '/' fails on every
            // platform.
            _inputIsValid = false;
            return;
        }
        
        _inputIsValid = true;
        try
        {
            await DocumentService.UpdateFileName(_documentId.Value, _currentFileName);
            await OnSubmitCallBack.InvokeAsync();
            await _dialog.Close();
        }
        catch (Exception)
        {
            _errorOccurred = true;
        }
        finally
        {
            // This also runs after a failed save, so the typed name is cleared whether or not the
            // save succeeded.
            _currentFileName = string.Empty;
        }
    }

    public async Task LoadDocument(Guid documentId)
    {
        // Set private parameters
        _documentId = documentId;
        var doc = await DocumentService.GetDocumentById(_documentId.Value);
        if (doc == null)
        {
            throw new InvalidOperationException("Document is required!");
        }

        if (doc.FileName != null)
        {
            
            _currentFileName = doc.FileName;
        }
    }

    private async void CloseCallBackInternal()
    {
        // First reset all the params
        _inputIsValid = null;
        _errorOccurred = false;
        _documentId = default!;
        _currentFileName = string.Empty;
        
        // Then invoke EventCallback to make sure all the private params are reset before it even gets closed.
        await CloseCallBack.InvokeAsync();
    }
}
