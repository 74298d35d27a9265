/*
 * Shows one document's page comments at a route that carries the dossier and document ids, one
 * page at a time, for the listed tenant roles. After the first render it loads the document and
 * the first page. Paging, the page-number input and the validation jump all end in
 * RefreshComments, which fetches the current page, clamps a page number that has gone past the end
 * and handles a 403 by sending the user to the base URI. PageNumber is zero-based while _inputPage
 * holds the one-based number the user sees.
 */
using System.Net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.Core.Anonymize.Services;
using Brateria.DossierManager.Portal.Core.Documents.Services;
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;
using Brateria.DossierManager.Portal.Core.Formatters;
using Brateria.DossierManager.Portal.Core.PageComments.Services;
using Brateria.DossierManager.Portal.Core.PageComments.ViewModels;
using Brateria.DossierManager.Portal.Core.Settings.Services;
using Brateria.DossierManager.Portal.Common.Toast;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;

namespace Brateria.DossierManager.Portal.PageComments.Components;

[Route("/dossier/{DossierId:int}/comments/{DocumentId:guid}")]
[Authorize(Roles =
    "IsTenantAdministrator, IsTenantAdministrator, IsTenantCoordinator, IsTenantHandler, IsReadOnly")]
public partial class PageCommentTable
{
    [Inject]
    private SessionStorageService SessionStorageService { get; set; } = null!;

    [Parameter, EditorRequired]
    public int DossierId { get; set; }

    [Parameter, EditorRequired]
    public Guid DocumentId { get; set; }

    private Boolean _pageCommentsLoading { get; set; } = false;

    public required string OrderByFieldName { get; set; } = "";

    public required bool OrderAscending { get; set; } = false;

    public int PageSize { get; set; } = 10;

    /// <summary>
    /// This is the last zero-based page index, not a page count: with 25 comments and PageSize 10,
    /// (25 - 1) / 10 = 2, so indices 0 to 2. With no comments (0 - 1) / 10 truncates to 0, giving a
    /// single empty page.
    /// </summary>
    public int TotalPages => Math.Max(0, (TotalPageComments - 1) / PageSize);

    public int TotalPageComments { get; set; } = 0;

    public int PageNumber { get; set; } = 0;

    private List<PageCommentListItemViewModel> _pageComments = [];

    [Inject]
    private IPageCommentService _documentCommentService { get; set; } = null!;

    [Inject]
    private IDocumentService _documentService { get; set; } = null!;

    [Inject]
    protected NavigationManager NavigationManager { get; set; } = null!;

    [Inject]
    private IAnonymizeService _anonymizeService { get; init; } = null!;

    [Inject]
    protected IJSRuntime JSRuntime { get; set; } = null!;

    [Inject]
    private ToastService _toastService { get; set; } = null!;

    private bool _isEditingPage { get; set; }
    private int _inputPage { get; set; }
    private DocumentViewModel? _document { get; set; }

    /// <summary>
    /// The work runs only on the first render, after the component is on the page, so the
    /// JavaScript tooltip call can reach the rendered markup; the last StateHasChanged shows the
    /// loaded document.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _document = await _documentService.GetDocumentById(this.DocumentId);
            await RefreshComments(refreshPage: true);
            await JSRuntime.InvokeVoidAsync("refreshTooltips");
            StateHasChanged();
        }
        await base.OnAfterRenderAsync(firstRender);
    }


    /// <summary>
    /// Replaces the list from outside the component; InvokeAsync routes the re-render through the
    /// component's dispatcher.
    /// </summary>
    public async void LoadPageComments(List<PageCommentListItemViewModel> pageComments)
    {
        _pageComments = pageComments;
        await InvokeAsync(StateHasChanged);
    }

    private async Task SubmitPageEditAsync()
    {
        _isEditingPage = false;
        await GoToPageAsync(_inputPage);
    }

    private async Task HandlePageInputKeyDownAsync(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            _isEditingPage = false;
            await GoToPageAsync(_inputPage);
        }
    }

    /// <summary>
    /// Takes a one-based page. With 25 comments and PageSize 10, page 3 gives index 2 and loads;
    /// page 4 or 0 falls outside 0 to TotalPages and nothing changes.
    /// </summary>
    private async Task GoToPageAsync(int page)
    {
        var index = page - 1;
        if (index >= 0 && index <= TotalPages)
        {
            PageNumber = index;
            _inputPage = page;
            await RefreshComments();
        }
    }

    /// <summary>
    /// Both step methods keep _inputPage one ahead of PageNumber so the page input shows the new
    /// page.
    /// </summary>
    private async Task PreviousPageAsync()
    {
        if (PageNumber > 0)
        {
            PageNumber--;
            _inputPage = PageNumber + 1;
            await RefreshComments();
        }
    }

    private async Task NextPageAsync()
    {
        if (PageNumber < TotalPages)
        {
            PageNumber++;
            _inputPage = PageNumber + 1;
            await RefreshComments();
        }
    }

    /// <summary>
    /// The result is rendered as raw markup, and blank or whitespace text gives empty markup
    /// instead of reaching the formatter.
    /// </summary>
    private static MarkupString FormatMentions(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return new MarkupString(string.Empty);
        }

        return MessageFormatter.CommentToMarkupMessage(text);
    }
    
    /// <summary>
    /// Stores the current relative path under "returnUrl" in session storage and reloads the
    /// document so its current state is checked. A null document throws.
    /// </summary>
    private async Task Validate(Guid documentId, Guid commentId)
    {
        var returnUrl = NavigationManager.ToBaseRelativePath(NavigationManager.Uri);
        SessionStorageService.SetItem("returnUrl", returnUrl);

        var document = await _documentService.GetDocumentById(documentId);

        if (document is null)
        {
            throw new RequiredPropertyIsNullException(nameof(document));
        }

        // Only documents in ValidationReady or Validating get a validation URL; any other state
        // shows a warning toast.
        var documentsToConfirm = new List<DocumentState>(3)
        {
            DocumentState.ValidationReady,
            DocumentState.Validating,
        };

        if (documentsToConfirm.Contains(document.State))
        {
            try
            {
                ValidateDocumentsResponseDto response = await _anonymizeService.GetDocumentManualValidationUrlAsync(DossierId, documentId);
                if (response.ManualValidationUrl is not null)
                {
                    var returnUrlEscaped = Uri.EscapeDataString(NavigationManager.Uri);
                    // The full current URI is escaped before going into returnurl so its own query
                    // characters don't split the outer query string; commentid tells the
                    // validation page which comment to open.
                    NavigationManager.NavigateTo(response.ManualValidationUrl?.ToString() +
                                           "?app=dossiermanager&commentid=" + commentId +
                                           "&returnurl=" + returnUrlEscaped);
                }
            }
            catch (Exception)
            {
                _toastService?.OpenWarningToast($"Document klaar zetten voor validatie mislukt.",
                    "Fout bij het klaar zetten.");
            }
        }
        else
        {
            _toastService?.OpenWarningToast($"Document heeft niet de juiste status om te valideren.",
                "Fout bij het klaar zetten.");
        }
        
        // Runs whether the validation step worked or not, so the list reflects any changes once
        // control comes back here.
        await RefreshComments();
    }

    /// <summary>
    /// Seeds the input with the one-based current page before the editor is shown.
    /// </summary>
    private void EnablePageEdit()
    {
        _inputPage = PageNumber + 1;
        _isEditingPage = true;
    }

    /// <summary>
    /// Turns the loading flag on and re-renders before the fetch; the finally block turns it off
    /// again on every path, including the early returns.
    /// </summary>
    private async Task RefreshComments(bool refreshPage = false)
    {
        _pageCommentsLoading = true;
        await InvokeAsync(StateHasChanged);

        if (refreshPage)
        {
            PageNumber = 0;
        }
        try
        {
            // OrderByFieldName is passed along as the sort field, with PageNumber and PageSize
            // selecting the slice.
            var (pageComments, page) =
                await _documentCommentService.GetDocumentComments(DocumentId, DossierId, OrderByFieldName, PageNumber, PageSize);

            TotalPageComments = page.Total;

            // If the total shrank, for example from 21 to 15 comments while on index 2, TotalPages
            // becomes 1, so PageNumber is set to 1 and the method calls itself once more to fetch
            // that page.
            if (TotalPages >= 0 && TotalPages < PageNumber)
            {
                PageNumber = TotalPages;
                await RefreshComments();
                return;
            }

            // A null or empty result clears the list rather than keeping the previous page's rows.
            if (pageComments == null || pageComments.Count == 0)
            {
                _pageComments = [];  // clear out all comments
                return;
            }
            _pageComments = pageComments.ToList<PageCommentListItemViewModel>();
        }
        catch (HttpRequestException ex)
        {
            // We krijgen hier: Response status code does not indicate success: 403 (Forbidden).
            // heropamrkt als defensieve catch hier, iets kan in de stappen hierboven 403 krijgen
            if ((int?)ex.StatusCode == (int)HttpStatusCode.Forbidden)
            {
                // Only a 403 status leads to this toast and the redirect. Other
                // HttpRequestException statuses are caught and leave the list as it was, and other
                // exception types propagate.
                _toastService?.OpenWarningToast($"Er zijn mogelijk meerdere omgevingen actief. Sluit deze eerst en probeer het daarna opnieuw.",
                        "Je kunt dit dossier nu niet openen. ");
                NavigationManager.NavigateTo(NavigationManager.BaseUri);
            }
        }
        finally
        {
            _pageCommentsLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }
}
