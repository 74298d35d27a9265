/*
 * Code-behind for a Blazor dialog that shows a document's original file hierarchy. Show fetches
 * the hierarchy by document id, maps it recursively into a DocumentItem tree held in _root, and
 * asks the component to re-render.
 */
using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.Core.Documents.Services;
using Brateria.DossierManager.Portal.Documents.Helpers;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.DossierManager.Portal.Documents.Components;

public partial class DocumentStructureDialog
{
    private DocumentItem? _root;

    [Parameter, EditorRequired]
    public bool? IsVisible { get; set; }

    [Parameter, EditorRequired]
    public EventCallback CloseCallBack { get; set; }

    [Inject]
    public IDocumentService DocumentService { get; set; } = null!;

    public async Task Show(Guid documentId)
    {
        var dto = await DocumentService.GetDocumentOriginalHierarchyById(documentId);

        // An empty response, with no original file name and no children, is treated like a missing
        // one and leaves _root null.
        if (dto == null || (string.IsNullOrEmpty(dto.OriginalFileName) && (dto.Children == null || dto.Children.Count == 0)))
        {
            _root = null;
        }
        else
        {
            _root = MapToDocumentItem(dto);
        }

        // Asks for a re-render so the dialog shows the new tree.
        StateHasChanged();
    }

    /// <summary>
    /// Maps each child with this same method, so the whole tree is copied. A null Children list
    /// becomes an empty list, so every node's child list is non-null.
    /// </summary>
    private static DocumentItem MapToDocumentItem(DocumentOriginalHierarchyResponseDto dto)
        => new(
            dto.FileName,
            dto.OriginalFileName,
            dto.IsRemovedWithDeduplication,
            dto.Children?.Select(MapToDocumentItem).ToList() ?? []
        );

    private static string GetIcon(string fileName)
        => DocumentIconHelper.GetIcon(fileName);

    private void CloseCallBackInternal()
        => CloseCallBack.InvokeAsync();
}
