/*
 * Renders the toolbar row above a subset's document table and runs its actions: paging, page-size
 * choice, selection feedback and bulk document operations. The parent supplies page state,
 * selection and callbacks as parameters. The bar never sets PageNumber itself; it reports requests
 * through ChangePageCallBack and ChangePageSizeCallBack and relies on the parent to re-render it
 * with new values. The two actions written here, RemoveFromSubset and AnonymizeDocuments, fetch
 * the current selection through GetSelectedDocumentsCallBack, call a service and end with
 * RefreshDocumentsCallBack so the table reloads. The inherited LoadingDocuments flag is shared
 * state: while it is true, BuildRenderTree hides navigation and actions and shows a spinner.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaButton;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using Brateria.DossierManager.Portal.Core.Constants;
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;
using Brateria.DossierManager.Portal.Core.Subsets.Services;
using Brateria.DossierManager.Portal.Core.Subsets.ViewModels;
using ButtonType = Brateria.DossierManager.Portal.ComponentLibrary.Styles.Type;

namespace Brateria.DossierManager.Portal.Documents.Components;

/// <summary>
/// Builds its markup by hand in BuildRenderTree rather than from a template. Members such as
/// SubsetId, Toast, Logger, LoadingDocuments, SetProcess and the validate, restore and repair
/// handlers come from DocumentTableActionBarBase.
/// </summary>
public class SubsetDocumentsTableActionBar : DocumentTableActionBarBase
{
	/// <summary>
	/// One-based page number typed into the page input while _isEditingPage is true. EnablePageEdit
	/// seeds it and the oninput binder updates it.
	/// </summary>
	int _inputPage;
	[Inject]
    protected ISubsetService SubsetService { get; set; }
    /// <summary>
    /// When true, Documents lists the documents left out of a select-all rather than the selected
    /// ones, which inverts the count in SelectedCount.
    /// </summary>
    [Parameter]
    public bool AllDocumentsSelected { get; set; } = false;
    
    /// <summary>
    /// The selected documents, or the excluded ones when AllDocumentsSelected is true. When null,
    /// BuildRenderTree shows neither the selected count nor the total count.
    /// </summary>
    [Parameter, EditorRequired]
    public IReadOnlyCollection<DocumentListItemViewModel> Documents { get; set; }
    [Parameter, EditorRequired]
    public EventCallback<string> MoveDocumentsCallback { get; set; }
    /// <summary>
    /// Zero-based index of the current page. The label shows PageNumber + 1, and GoToPage converts
    /// the user's one-based page back to this form.
    /// </summary>
    [Parameter]
    public int PageNumber
    {
	    get; set;
    }
    [Parameter]
    public int TotalDocuments
    {
	    get; set;
    }
    
    [Parameter]
    public int PageSize { get; set; }
    /// <summary>
    /// Sizes offered in the page-size select. The expression body builds a new list on every read.
    /// </summary>
    private static List<int> _pageSizes => [10, 20, 50, 100];
    /// <summary>
    /// Zero-based index of the last page, not a page count; that is why the label and the last-page
    /// button add one. Example: 45 documents at PageSize 20 gives 44 / 20 = 2, so pages 0 to 2
    /// exist and the label reads "/3". 0 documents gives Max(-1, 0) / 20 = 0, which still counts as
    /// one page. PageSize must not be zero because it is the divisor.
    /// </summary>
    public int TotalPages => (Math.Max(TotalDocuments - 1, 0) / PageSize);

    /// <summary>
    /// Receives "next", "previous" or a zero-based page index formatted with the invariant culture.
    /// The parent is expected to tell these apart.
    /// </summary>
    [Parameter, EditorRequired]
    public EventCallback<string> ChangePageCallBack { get; set; }
   
    /// <summary>
    /// Receives the new page size parsed from the select's value.
    /// </summary>
    [Parameter, EditorRequired]
    public EventCallback<int> ChangePageSizeCallBack { get; set; }
	[Inject] 
    public required IJSRuntime JSRuntime { get; set; }
	
	[Parameter]
	public IReadOnlyCollection<DocumentListItemViewModel> CutDocuments { get; set; } = Array.Empty<DocumentListItemViewModel>();
	
	[Parameter]
	public EventCallback<bool> CutModeChanged { get; set; }
	
	[Parameter]
	public bool CutMode { get; set; } = false;
	
	[Parameter]
	public int? NewOrderIndex { get; set; }
	
	[Parameter]
	public string OrderByFieldName { get; set; }
	
	[Parameter]
	public bool OrderAscending { get; set; }
	
	[Parameter]
	public EventCallback ShowCreateExportDialogCallBack { get; set; }
	/// <summary>
	/// Switches the page label to a numeric input. It is set by EnablePageEdit and cleared by
	/// GoToPage or Escape.
	/// </summary>
	private bool _isEditingPage { get; set; }

    /// <summary>
    /// In select-all mode the count is the total minus the exclusions. Example: TotalDocuments 45
    /// with 3 entries in Documents gives 42. A null Documents counts as 0 in both modes.
    /// </summary>
    private int SelectedCount =>
        AllDocumentsSelected ? (TotalDocuments - (Documents?.Count ?? 0)) : (Documents?.Count ?? 0);

    /// <summary>
    /// Picks the filled icon on the select-all button. With 0 documents and nothing selected this
    /// is 0 == 0, so the filled icon shows.
    /// </summary>
    private bool AllReallyChecked => SelectedCount == TotalDocuments;

    /// <summary>
    /// Starts the input at the current page in one-based form, so page index 2 shows as 3.
    /// </summary>
    private void EnablePageEdit()
    {
	    _inputPage = PageNumber + 1;
	    _isEditingPage = true;
    }
    /// <summary>
    /// Values that do not parse as an integer are ignored, so the page size stays the same.
    /// </summary>
    private void OnPageSizeChanged(ChangeEventArgs e)
    {
	    if (int.TryParse(e.Value?.ToString(), out var newSize))
	    {
		    ChangePageSizeCallBack.InvokeAsync(newSize);
	    }
    }
    /// <summary>
    /// Shared by the Enter key and the input's blur event, so both leaving the field and pressing
    /// Enter apply the typed page.
    /// </summary>
    private async Task SubmitPageEdit()
    {
	    await GoToPage(_inputPage);
    }
    /// <summary>
    /// Takes a one-based page. Example: with TotalPages 2, page 3 is accepted and sent as "2",
    /// while page 0 or 4 sends nothing. Both the first-page button (page 1) and the last-page
    /// button (TotalPages + 1) call this too.
    /// </summary>
    private async Task GoToPage(int page)
    {
	    if (page > 0 && page <= TotalPages + 1)
	    {
		    if (ChangePageCallBack.HasDelegate)
		    {
			    // Invariant formatting keeps the index free of culture-specific digit grouping, so
			    // the parent can parse it reliably.
			    await ChangePageCallBack.InvokeAsync((page - 1).ToString(CultureInfo.InvariantCulture));
		    }
	    }
	    // Runs even for an out-of-range page, so an invalid entry closes the input and the label
	    // shows the unchanged page again.
	    _isEditingPage = false;
    }
    /// <summary>
    /// Enter applies the typed page and Escape drops it without navigating. Other keys do nothing
    /// here, and typing itself is handled by the oninput binder.
    /// </summary>
    private async Task HandlePageInputKeyDown(KeyboardEventArgs e)
    {
	    if (e.Key == "Enter")
	    {
		    await SubmitPageEdit();
	    }
	    else if (e.Key == "Escape")
	    {
		    _isEditingPage = false;
	    }
    }

    /// <summary>
    /// Removes the selected documents from the subset identified by SubsetId. A missing SubsetId or
    /// a missing callback throws before anything is fetched.
    /// </summary>
    private async Task RemoveFromSubset()
    {
	    if (SubsetId == Guid.Empty) throw new InvalidOperationException("SubsetId is required!");
	    if (GetSelectedDocumentsCallBack == null) throw new InvalidOperationException("Function GetSelectedDocumentsCallBack is required!");
	    if (RefreshDocumentsCallBack == null) throw new InvalidOperationException("Function RefreshDocumentsCallBack is required!");
	    
	    // The selection is fetched at click time from the parent rather than taken from Documents,
	    // so select-all mode is resolved by the parent.
	    var selectedDocuments = await GetSelectedDocumentsCallBack();

	    // An empty selection returns at once, with no service call, no toast and no refresh.
	    if (selectedDocuments.Count == 0)
	    {
		    return;
	    }

	    // A failure is logged and shown as an error toast but not rethrown, so the refresh below
	    // still runs.
	    try
	    {
		    await SubsetService.RemoveDocumentsFromSubset(SubsetId, [.. selectedDocuments.Select(x => x.DocumentId)]);
		    Toast?.ShowSuccess("Document(en) verwijderd uit subset.", "Document(en) verwijderd");
	    }
	    catch(Exception ex)
	    {
		    Logger.LogError("An error occurred while trying to remove a document from a subset: {Exception}", ex);
		    Toast?.ShowError("Er is iets fout gegaan tijdens het verwijderen van het document uit de subset", "Er is een fout opgetreden");
	    }
	    
	    // Reloads the table after both success and failure, so it reflects whatever the service
	    // actually removed.
	    await RefreshDocumentsCallBack();
    }

    /// <summary>
    /// Only requests the next page; the parent decides what "next" means and sends back a new
    /// PageNumber.
    /// </summary>
    private async Task NextPage()
    {
	    if (ChangePageCallBack.HasDelegate)
	    {
		    await ChangePageCallBack.InvokeAsync("next");
	    }
    }
    private async Task PreviousPage()
    {
	    if (ChangePageCallBack.HasDelegate)
	    {
		    await ChangePageCallBack.InvokeAsync("previous");
	    }
    }
    /// <summary>
    /// Calls the page's "refreshTooltips" JavaScript function once, after the first render only.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
            await JSRuntime.InvokeVoidAsync("refreshTooltips");
    }
    /// <summary>
    /// Queues the selected documents for anonymization, one service call per document, and reports
    /// progress through SetProcess while LoadingDocuments keeps the bar in its busy state.
    /// </summary>
    private async Task AnonymizeDocuments()
    {
	    if (GetSelectedDocumentsCallBack == null) throw new InvalidOperationException("Function GetSelectedDocumentsCallBack is required!");
	    if (RefreshDocumentsCallBack == null) throw new InvalidOperationException("Function RefreshDocumentsCallBack is required!");

	    var selectedDocuments = await GetSelectedDocumentsCallBack();
	    
	    if (selectedDocuments.Count == 0)
	    {
		    return;
	    }

        // States that block queueing. A removed document is blocked no matter what its state is.
        var invalidDocumentStates = new List<DocumentState>
        {
	        DocumentState.Anonymized,
	        DocumentState.Processing,
	        DocumentState.Validating,
	        DocumentState.Queued,
        };
        
        // When every selected document is blocked, only a warning is shown and nothing is queued,
        // and LoadingDocuments is never set.
        if (selectedDocuments.All(d => invalidDocumentStates.Contains(d.State) || d.IsRemoved))
        {
            Toast?.ShowWarning("LET OP! U kunt alleen documenten in de wachtrij zetten met de status 'Nieuw'. Geen van de geselecteerde documenten heeft deze status.", "Foutieve documentselectie");
            return;
        }

        // With a mixed selection the warning is shown and the valid part still goes ahead.
        if (selectedDocuments.Any(d => invalidDocumentStates.Contains(d.State) || d.IsRemoved)) {
            Toast?.ShowWarning("LET OP! U kunt alleen documenten in de wachtrij zetten met de status 'Nieuw'. Hierdoor worden niet alle door u geselecteerde documenten in de wachtrij geplaatst.", "Foutieve documentselectie");
        }
        
        // From here until the end, the bar renders a spinner instead of its buttons.
        LoadingDocuments = true;

        // Only New, non-removed documents are processed. A document in any state that is neither
        // New nor in the blocked list passes the checks above but is still left out here.
        var validDocuments = selectedDocuments.Where(x => x.State == DocumentState.New && !x.IsRemoved).ToList();
        var total = validDocuments.Count;
        var processCounter = 0;
        
        // Reports 0 of total before the first call, so the progress display starts at zero.
        SetProcess(processCounter, total);

        try
        {
	        foreach (var document in validDocuments)
	        {
		        // Documents with an archive file extension (compared in lower case) are skipped
		        // without a service call and are not counted. The progress counter can therefore
		        // end below total.
		        if (!FileExtensionConstants.ArchiveFileTypes.Contains(document.OriginalFileExtension?.ToLowerInvariant()) || document.IsRemoved)
				{
					if (document.State == DocumentState.New)
					{
						await documentService.AnonymizeDocument(document.DocumentId, DossierId);
					}

					// The progress is reported before the counter goes up, so each call shows the
					// number of documents finished before this one. Example: three documents
					// report 0, 1 and 2, and the null call after the loop clears the display.
					SetProcess(processCounter, total);
					processCounter += 1;
				}
	        }
        }
        catch (Exception)
        {
            // Any exception stops the loop. Documents already queued stay queued, and the
            // remaining ones are not attempted.
            Toast?.ShowError("Er is een fout opgetreden tijdens het plaatsen van documenten in de wachtrij.", "Er is een fout opgetreden");
            LoadingDocuments = false;
            // A null progress value ends the progress display. The busy state is cleared before
            // the refresh so the bar is usable again.
            SetProcess(null, total);
            await RefreshDocumentsCallBack();
            return;
        }

        // On success the progress display is cleared and the table reloaded before the toast
        // shows. LoadingDocuments is cleared last.
        SetProcess(null, total);
        await RefreshDocumentsCallBack();
        Toast?.ShowSuccess("Documenten in wachtrij geplaatst", "In wachtrij geplaatst");

        LoadingDocuments = false;
    }
    /// <summary>
    /// Opening the export dialog is left entirely to the parent's callback.
    /// </summary>
    private async Task ShowCreateExportDialog()
    {
	    await ShowCreateExportDialogCallBack.InvokeAsync();
    }

    /// <summary>
    /// Sequence numbers are fixed per position in the code so the renderer can match frames between
    /// renders. New elements need their own unused numbers, and the existing ones must not be
    /// renumbered. The output is one table cell with a three-column row: navigation on the left,
    /// the selection count and actions in the middle, page size and totals on the right.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
	    // A colspan of 100 lets the cell stretch across every column of the table it sits in.
	    builder.OpenElement(0, "td");
	    builder.AddAttribute(1, "colspan", "100");
	    builder.OpenElement(2, "div");
	    builder.AddAttribute(3, "class", "row");

	    builder.OpenElement(4, "div");
	    builder.AddAttribute(5, "class", "col d-flex align-items-center justify-content-start");
	    // Navigation, select-all and the refresh toggle are left out entirely while documents are
	    // loading. The left column stays present but empty, which keeps the layout in place.
	    if (!LoadingDocuments)
	    {
		    builder.OpenComponent<EvviviaButton>(6);
		    builder.AddComponentParameter(7, "IsLoading", LoadingDocuments);
		    builder.AddComponentParameter(8, "Colour", Colour.Secondary);
		    builder.AddComponentParameter(9, "Type", ButtonType.Text);
		    builder.AddComponentParameter(10, "Radius", Radius.Default);
		    // Passes page 1 because GoToPage expects a one-based page.
		    builder.AddComponentParameter(11, "OnButtonClick", EventCallback.Factory.Create(this, () => GoToPage(1)));
		    // First and previous are disabled on page index 0, the first page.
		    builder.AddComponentParameter(12, "Disabled", PageNumber == 0);
		    builder.AddComponentParameter(13, "ToolTip", "Eerste Pagina");
		    builder.AddComponentParameter(14, "Icon", "bi-chevron-double-left text-primary");
		    builder.CloseComponent();
		    builder.AddMarkupContent(15, "\r\n\t\t\t\t");

		    builder.OpenComponent<EvviviaButton>(16);
		    builder.AddComponentParameter(17, "IsLoading", LoadingDocuments);
		    builder.AddComponentParameter(18, "Colour", Colour.Secondary);
		    builder.AddComponentParameter(19, "Type", ButtonType.Text);
		    builder.AddComponentParameter(20, "Radius", Radius.Default);
		    builder.AddComponentParameter(21, "OnButtonClick", EventCallback.Factory.Create(this, PreviousPage));
		    builder.AddComponentParameter(22, "Disabled", PageNumber == 0);
		    builder.AddComponentParameter(23, "ToolTip", "Vorige Pagina");
		    builder.AddComponentParameter(24, "Icon", "bi-chevron-left text-primary");
		    builder.CloseComponent();

		    // The label and the input take turns; clicking the label calls EnablePageEdit, which
		    // swaps in the input.
		    if (!_isEditingPage)
		    {
			    builder.OpenElement(25, "div");
			    builder.AddAttribute(26, "class", "text-body-secondary me-2 text-lowercase evvivia-cursor-pointer");
			    builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EnablePageEdit));
			    builder.AddMarkupContent(28, "\r\n\t\t\t\t\t\tPagina ");
			    builder.AddContent(29, PageNumber + 1);
			    builder.AddContent(30, "/");
			    builder.AddContent(31, TotalPages + 1);
			    builder.CloseElement();
		    }
		    else
		    {
			    // Its min and max match the range GoToPage accepts, though a typed value outside
			    // them still reaches GoToPage and is dropped there.
			    builder.OpenElement(32, "input");
			    builder.AddAttribute(33, "type", "number");
			    builder.AddAttribute(34, "min", "1");
			    builder.AddAttribute(35, "max", TotalPages + 1);
			    builder.AddAttribute(36, "class", "form-control form-control-sm me-2");
			    builder.AddAttribute(37, "style", "width: 80px; display: inline-block;");
			    builder.AddAttribute(38, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandlePageInputKeyDown));
			    // Blur also submits, so clicking elsewhere applies the typed page the same way
			    // Enter does.
			    builder.AddAttribute(39, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, SubmitPageEdit));
			    builder.AddAttribute(40, "value", BindConverter.FormatValue(_inputPage, CultureInfo.InvariantCulture));
			    // Together with the value attribute this forms a two-way binding that updates
			    // _inputPage on each input event, parsed with the invariant culture.
			    builder.AddAttribute(41, "oninput", EventCallback.Factory.CreateBinder(this, (int value) => _inputPage = value, _inputPage, CultureInfo.InvariantCulture));
			    builder.SetUpdatesAttributeName("value");
			    builder.CloseElement();
		    }

		    builder.OpenComponent<EvviviaButton>(42);
		    builder.AddComponentParameter(43, "IsLoading", LoadingDocuments);
		    builder.AddComponentParameter(44, "Colour", Colour.Secondary);
		    builder.AddComponentParameter(45, "Type", ButtonType.Text);
		    builder.AddComponentParameter(46, "Radius", Radius.Default);
		    builder.AddComponentParameter(47, "OnButtonClick", EventCallback.Factory.Create(this, NextPage));
		    // Next and last are disabled when the current index equals the last index.
		    builder.AddComponentParameter(48, "Disabled", PageNumber == TotalPages);
		    builder.AddComponentParameter(49, "ToolTip", "Volgende Pagina");
		    builder.AddComponentParameter(50, "Icon", "bi-chevron-right text-primary");
		    builder.CloseComponent();
		    builder.AddMarkupContent(51, "\r\n\t\t\t\t");

		    builder.OpenComponent<EvviviaButton>(52);
		    builder.AddComponentParameter(53, "IsLoading", LoadingDocuments);
		    builder.AddComponentParameter(54, "Colour", Colour.Secondary);
		    builder.AddComponentParameter(55, "Type", ButtonType.Text);
		    builder.AddComponentParameter(56, "Radius", Radius.Default);
		    // TotalPages + 1 turns the last zero-based index into the one-based page GoToPage
		    // expects.
		    builder.AddComponentParameter(57, "OnButtonClick", EventCallback.Factory.Create(this, () => GoToPage(TotalPages + 1)));
		    builder.AddComponentParameter(58, "Disabled", PageNumber == TotalPages);
		    builder.AddComponentParameter(59, "ToolTip", "Laatste Pagina");
		    builder.AddComponentParameter(60, "Icon", "bi-chevron-double-right text-primary");
		    builder.CloseComponent();
		    builder.AddMarkupContent(61, "\r\n                ");

		    // These two buttons receive no IsLoading value, unlike the navigation buttons.
		    builder.OpenComponent<EvviviaButton>(62);
		    builder.AddComponentParameter(63, "Colour", Colour.Secondary);
		    builder.AddComponentParameter(64, "Type", ButtonType.Text);
		    builder.AddComponentParameter(65, "Radius", Radius.Default);
		    // The filled icon shows once SelectedCount matches TotalDocuments.
		    builder.AddComponentParameter(66, "Icon", AllReallyChecked ? "bi-file-check-fill text-primary" : "bi-file-check text-primary");
		    builder.AddComponentParameter(67, "OnButtonClick", EventCallback.Factory.Create(this, SelectAllDocuments));
		    builder.AddComponentParameter(68, "ToolTip", "Selecteer alle documenten");
		    builder.CloseComponent();
		    builder.AddMarkupContent(69, "\r\n                ");

		    builder.OpenComponent<EvviviaButton>(70);
		    builder.AddComponentParameter(71, "Colour", Colour.Secondary);
		    builder.AddComponentParameter(72, "Type", ButtonType.Text);
		    builder.AddComponentParameter(73, "Radius", Radius.Default);
		    // Both the icon and the tooltip follow IsRefreshManuallyPaused, so the button shows
		    // the action that a click would take.
		    builder.AddComponentParameter(74, "Icon", IsRefreshManuallyPaused ? "bi-pause-circle-fill text-warning" : "bi-arrow-repeat text-primary");
		    builder.AddComponentParameter(75, "OnButtonClick", EventCallback.Factory.Create(this, ToggleManualRefreshPause));
		    builder.AddComponentParameter(76, "ToolTip", IsRefreshManuallyPaused ? "Automatisch verversen hervatten" : "Automatisch verversen pauzeren");
		    builder.CloseComponent();
	    }
	    builder.CloseElement();
	    builder.AddMarkupContent(77, "\r\n\t\t");

	    builder.OpenElement(78, "div");
	    builder.AddAttribute(79, "class", "col d-flex align-items-center justify-content-center");
	    // The selected count is shown even while loading, next to the spinner.
	    if (Documents != null)
	    {
		    builder.AddMarkupContent(80, "<i class=\"bi-check-lg text-primary me-1\"></i>\r\n\t\t\t\t");
		    builder.OpenElement(81, "div");
		    builder.AddAttribute(82, "class", "text-body-secondary me-2 text-lowercase");
		    builder.AddContent(83, SelectedCount);
		    builder.AddContent(84, " Geselecteerd");
		    builder.CloseElement();
	    }
	    // While loading, a spinner replaces the whole action area. The role checks below are not
	    // rendered at all then.
	    if (LoadingDocuments)
	    {
		    builder.AddMarkupContent(85, "<span class=\"spinner-border text-black-50 spinner-border-sm\" role=\"status\" aria-hidden=\"true\"></span>");
		    builder.AddContent(86, " ");
	    }
	    else
	    {
		    // Users in any of the listed roles get the full action set; everyone else falls
		    // through to NotAuthorized.
		    builder.OpenComponent<AuthorizeView>(87);
		    // AuthorizeView treats this as a comma-separated list and requires only one of the
		    // roles.
		    builder.AddComponentParameter(88, "Roles", "IsTenantAdministrator, IsTenantHandler, IsTenantCoordinator, IsGlobalAdmin, IsIdpTenantAdmin");
		    builder.AddAttribute(89, "Authorized", (RenderFragment<AuthenticationState>)(subsetAllAllowedAuth => actionsBuilder =>
		    {
			    actionsBuilder.OpenComponent<EvviviaButton>(90);
			    actionsBuilder.AddComponentParameter(91, "Type", ButtonType.Icon);
			    actionsBuilder.AddComponentParameter(92, "Radius", Radius.Default);
			    actionsBuilder.AddComponentParameter(93, "Size", Size.Small);
			    actionsBuilder.AddComponentParameter(94, "IsLoading", LoadingDocuments);
			    actionsBuilder.AddComponentParameter(95, "OnButtonClick", EventCallback.Factory.Create(this, RemoveFromSubset));
			    actionsBuilder.AddComponentParameter(96, "ToolTip", "Verwijder selectie uit subset");
			    actionsBuilder.AddComponentParameter(97, "Icon", "bi-folder-minus text-primary");
			    actionsBuilder.CloseComponent();
			    actionsBuilder.AddMarkupContent(98, "\r\n\t\t\t\t\t\t");

			    actionsBuilder.OpenComponent<EvviviaButton>(99);
			    actionsBuilder.AddComponentParameter(100, "Colour", Colour.Secondary);
			    actionsBuilder.AddComponentParameter(101, "Type", ButtonType.Text);
			    actionsBuilder.AddComponentParameter(102, "Radius", Radius.Default);
			    actionsBuilder.AddComponentParameter(103, "IsLoading", LoadingDocuments);
			    actionsBuilder.AddComponentParameter(104, "OnButtonClick", EventCallback.Factory.Create(this, AnonymizeDocuments));
			    actionsBuilder.AddComponentParameter(105, "ToolTip", "Anonimiseer selectie");
			    actionsBuilder.AddComponentParameter(106, "Icon", "bi-play text-primary");
			    actionsBuilder.CloseComponent();
			    actionsBuilder.AddMarkupContent(107, "\r\n                        ");

			    actionsBuilder.OpenComponent<EvviviaButton>(108);
			    actionsBuilder.AddComponentParameter(109, "IsLoading", LoadingDocuments);
			    actionsBuilder.AddComponentParameter(110, "OnButtonClick", EventCallback.Factory.Create(this, () => ValidateDocuments(OrderAscending, OrderByFieldName)));
			    actionsBuilder.AddComponentParameter(111, "ToolTip", "Valideer selectie");
			    actionsBuilder.AddComponentParameter(112, "Icon", "bi-list-check text-primary");
			    actionsBuilder.AddComponentParameter(113, "Colour", Colour.Secondary);
			    actionsBuilder.AddComponentParameter(114, "Type", ButtonType.Text);
			    actionsBuilder.AddComponentParameter(115, "Radius", Radius.Default);
			    actionsBuilder.CloseComponent();
			    actionsBuilder.AddMarkupContent(116, "\r\n\t\t\t\t\t\t");

			    actionsBuilder.OpenComponent<EvviviaButton>(117);
			    actionsBuilder.AddComponentParameter(118, "IsLoading", LoadingDocuments);
			    actionsBuilder.AddComponentParameter(119, "OnButtonClick", EventCallback.Factory.Create(this, ShowCreateExportDialog));
			    actionsBuilder.AddComponentParameter(120, "ToolTip", "Creëer export");
			    actionsBuilder.AddComponentParameter(121, "Colour", Colour.Secondary);
			    actionsBuilder.AddComponentParameter(122, "Type", ButtonType.Text);
			    actionsBuilder.AddComponentParameter(123, "Radius", Radius.Default);
			    actionsBuilder.AddComponentParameter(124, "Icon", "bi-download text-primary");
			    actionsBuilder.CloseComponent();
			    actionsBuilder.AddMarkupContent(125, "\r\n\t\t\t\t\t\t");

			    // Repair buttons need one of these two roles in addition to the outer check, so
			    // tenant roles alone do not show them.
			    actionsBuilder.OpenComponent<AuthorizeView>(126);
			    actionsBuilder.AddComponentParameter(127, "Roles", "IsGlobalAdmin, IsIdpTenantAdmin");
			    actionsBuilder.AddAttribute(128, "Authorized", (RenderFragment<AuthenticationState>)(subsetAdminAuth => adminBuilder =>
			    {
				    adminBuilder.OpenComponent<EvviviaButton>(129);
				    adminBuilder.AddComponentParameter(130, "IsLoading", LoadingDocuments);
				    adminBuilder.AddComponentParameter(131, "OnButtonClick", EventCallback.Factory.Create(this, RecoverFaultyDocuments));
				    adminBuilder.AddComponentParameter(132, "ToolTip", "Repareer documenten");
				    adminBuilder.AddComponentParameter(133, "Colour", Colour.Secondary);
				    adminBuilder.AddComponentParameter(134, "Type", ButtonType.Text);
				    adminBuilder.AddComponentParameter(135, "Radius", Radius.Default);
				    adminBuilder.AddComponentParameter(136, "Icon", "bi-tools text-primary");
				    adminBuilder.CloseComponent();
				    adminBuilder.AddMarkupContent(137, "\r\n\t\t\t\t\t\t\t\t");

				    adminBuilder.OpenComponent<EvviviaButton>(138);
				    adminBuilder.AddComponentParameter(139, "IsLoading", LoadingDocuments);
				    adminBuilder.AddComponentParameter(140, "OnButtonClick", EventCallback.Factory.Create(this, RecoverAndProcessFaultyDocuments));
				    adminBuilder.AddComponentParameter(141, "ToolTip", "Repareer en verwerk documenten");
				    adminBuilder.AddComponentParameter(142, "Colour", Colour.Secondary);
				    adminBuilder.AddComponentParameter(143, "Type", ButtonType.Text);
				    adminBuilder.AddComponentParameter(144, "Radius", Radius.Default);
				    adminBuilder.AddComponentParameter(145, "Icon", "bi-wrench-adjustable text-primary");
				    adminBuilder.CloseComponent();
			    }));
			    actionsBuilder.CloseComponent();
			    actionsBuilder.AddMarkupContent(146, "\r\n\t\t\t\t\t\t");

			    // Delete needs one of the three tenant roles, so a user whose only role is
			    // IsGlobalAdmin or IsIdpTenantAdmin gets no delete button.
			    actionsBuilder.OpenComponent<AuthorizeView>(147);
			    actionsBuilder.AddComponentParameter(148, "Roles", "IsTenantAdministrator, IsTenantHandler, IsTenantCoordinator");
			    actionsBuilder.AddAttribute(149, "Authorized", (RenderFragment<AuthenticationState>)(subsetDeleteAuth => deleteBuilder =>
			    {
				    deleteBuilder.OpenComponent<EvviviaButton>(150);
				    deleteBuilder.AddComponentParameter(151, "IsLoading", LoadingDocuments);
				    deleteBuilder.AddComponentParameter(152, "OnButtonClick", EventCallback.Factory.Create(this, ShowDeleteDocumentsDialog));
				    deleteBuilder.AddComponentParameter(153, "ToolTip", "Verwijder selectie");
				    deleteBuilder.AddComponentParameter(154, "Colour", Colour.Secondary);
				    deleteBuilder.AddComponentParameter(155, "Type", ButtonType.Text);
				    deleteBuilder.AddComponentParameter(156, "Radius", Radius.Default);
				    deleteBuilder.AddComponentParameter(157, "Icon", "bi-trash3 text-primary");
				    deleteBuilder.CloseComponent();
			    }));
			    actionsBuilder.CloseComponent();
			    actionsBuilder.AddMarkupContent(158, "\r\n\t\t\t\t\t\t");

			    actionsBuilder.OpenComponent<EvviviaButton>(159);
			    actionsBuilder.AddComponentParameter(160, "IsLoading", LoadingDocuments);
			    actionsBuilder.AddComponentParameter(161, "OnButtonClick", EventCallback.Factory.Create(this, RestoreDocuments));
			    actionsBuilder.AddComponentParameter(162, "ToolTip", "Verwijderde documenten herstellen");
			    actionsBuilder.AddComponentParameter(163, "Colour", Colour.Secondary);
			    actionsBuilder.AddComponentParameter(164, "Type", ButtonType.Text);
			    actionsBuilder.AddComponentParameter(165, "Radius", Radius.Default);
			    actionsBuilder.AddComponentParameter(166, "Icon", "bi-arrow-counterclockwise text-primary");
			    actionsBuilder.CloseComponent();
			    actionsBuilder.AddMarkupContent(167, "\r\n\t\t\t\t\t\t");

			    // The same tenant roles as delete apply here, so admin-only users do not see this
			    // button either.
			    actionsBuilder.OpenComponent<AuthorizeView>(168);
			    actionsBuilder.AddComponentParameter(169, "Roles", "IsTenantAdministrator, IsTenantHandler, IsTenantCoordinator");
			    actionsBuilder.AddAttribute(170, "Authorized", (RenderFragment<AuthenticationState>)(subsetRevalidateAuth => revalidateBuilder =>
			    {
				    revalidateBuilder.OpenComponent<EvviviaButton>(171);
				    revalidateBuilder.AddComponentParameter(172, "IsLoading", LoadingDocuments);
				    revalidateBuilder.AddComponentParameter(173, "OnButtonClick", EventCallback.Factory.Create(this, ReValidateDocuments));
				    revalidateBuilder.AddComponentParameter(174, "ToolTip", "Herstel status In Gebruik");
				    revalidateBuilder.AddComponentParameter(175, "Colour", Colour.Secondary);
				    revalidateBuilder.AddComponentParameter(176, "Type", ButtonType.Text);
				    revalidateBuilder.AddComponentParameter(177, "Radius", Radius.Default);
				    revalidateBuilder.AddComponentParameter(178, "Icon", "bi bi-magic text-primary");
				    revalidateBuilder.CloseComponent();
			    }));
			    actionsBuilder.CloseComponent();
		    }));
		    // Users outside the outer roles only get the validate button, which passes the current
		    // sort field and direction just as the authorized one does.
		    builder.AddAttribute(179, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => fallbackBuilder =>
		    {
			    fallbackBuilder.OpenComponent<EvviviaButton>(180);
			    fallbackBuilder.AddComponentParameter(181, "IsLoading", LoadingDocuments);
			    fallbackBuilder.AddComponentParameter(182, "OnButtonClick", EventCallback.Factory.Create(this, () => ValidateDocuments(OrderAscending, OrderByFieldName)));
			    fallbackBuilder.AddComponentParameter(183, "ToolTip", "Valideer selectie");
			    fallbackBuilder.AddComponentParameter(184, "Icon", "bi-list-check text-primary");
			    fallbackBuilder.AddComponentParameter(185, "Colour", Colour.Secondary);
			    fallbackBuilder.AddComponentParameter(186, "Type", ButtonType.Text);
			    fallbackBuilder.AddComponentParameter(187, "Radius", Radius.Default);
			    fallbackBuilder.CloseComponent();
		    }));
		    builder.CloseComponent();
	    }
	    builder.CloseElement();
	    builder.AddMarkupContent(188, "\r\n\t\t");

	    builder.OpenElement(189, "div");
	    builder.AddAttribute(190, "class", "col d-flex align-items-center justify-content-end");
	    // The page-size select and total count are hidden while loading, in the same way as the
	    // navigation.
	    if (!LoadingDocuments)
	    {
		    builder.OpenElement(191, "div");
		    builder.OpenElement(192, "select");
		    builder.AddAttribute(193, "class", "form-select form-select-sm me-2");
		    builder.AddAttribute(194, "aria-label", "Aantal items per pagina");
		    builder.AddAttribute(195, "style", "width: auto; display: inline-block;");
		    builder.AddAttribute(196, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPageSizeChanged));
		    // Each option reuses sequence numbers 197 to 201 on every pass of the loop, which is
		    // how repeated content is written by hand.
		    foreach (var size in _pageSizes)
		    {
			    builder.OpenElement(197, "option");
			    builder.AddAttribute(198, "value", size);
			    // Only the option equal to PageSize is marked selected. If PageSize is not one of
			    // the offered values, none is marked and the browser shows the first option.
			    builder.AddAttribute(199, "selected", size == PageSize);
			    builder.AddContent(200, size);
			    builder.AddMarkupContent(201, " per pagina\r\n\t\t\t\t\t\t\t");
			    builder.CloseElement();
		    }
		    builder.CloseElement();
		    builder.CloseElement();

		    // TotalDocuments appears here only when Documents is not null, the same condition that
		    // controls the selected count.
		    if (Documents != null)
		    {
			    builder.OpenElement(202, "div");
			    builder.AddAttribute(203, "class", "text-body-secondary me-2 text-lowercase");
			    builder.AddContent(204, TotalDocuments);
			    builder.AddContent(205, " Documenten");
			    builder.CloseElement();
		    }
	    }
	    builder.CloseElement();

	    builder.CloseElement();
	    builder.CloseElement();
    }
}
