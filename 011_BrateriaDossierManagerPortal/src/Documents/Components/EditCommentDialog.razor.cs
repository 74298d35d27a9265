using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Core.Documents.Services;

namespace Brateria.DossierManager.Portal.Documents.Components;

public partial class EditCommentDialog : ComponentBase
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
    private string _currentComment = string.Empty;
    private bool _errorOccurred;

    /// <summary>
    /// The service update, the parent callback and the close run in this order. If any of them
    /// throws, the dialog stays open and shows the error banner. The typed note is cleared only
    /// when no error occurred, so a retry sends it again.
    /// </summary>
    private async Task UpdateComment()
    {
        if (_dialog == null)
        {
            throw new InvalidOperationException("Ref to _dialog is required!");
        }
        
        if (_documentId is null)
        {
            throw new InvalidOperationException("DocumentId is required!");
        }

        try
        {
            await DocumentService.UpdateComment(_documentId.Value, _currentComment);
            await OnSubmitCallBack.InvokeAsync();
            await _dialog.Close();
        }
        catch (Exception)
        {
            _errorOccurred = true;
        }
        finally
        {
            if (!_errorOccurred)
            {
                _currentComment = string.Empty;
            }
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

        // A null comment leaves the field as it was, which is empty after a close reset.
        if (doc.Comment != null)
        {
            
            _currentComment = doc.Comment;
        }
    }

    /// <summary>
    /// State is reset before the parent is notified, so the next LoadDocument starts from an empty
    /// field with no error banner.
    /// </summary>
    private async void CloseCallBackInternal()
    {
        // First reset all the params
        _errorOccurred = false;
        _documentId = default!;
        _currentComment = string.Empty;
        
        // Then invoke EventCallback to make sure all the private params are reset before it even gets closed.
        await CloseCallBack.InvokeAsync();
    }
}
