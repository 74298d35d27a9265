/*
 * Shows the documents that resemble one chosen document within a dossier, with a search box,
 * paging and a sortable table. Every reload goes through RefreshDocuments. It fetches the similar
 * list from the document service, filters and orders it, takes the current page and pushes that
 * slice into the DocumentTable it holds by reference. Search keystrokes trigger a reload at once
 * on Enter, or later through a debouncer for other keys. The first load waits for
 * OnAfterRenderAsync because the table reference only exists after rendering. Paging state lives
 * on this page and is handed back to the table on every render.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaButton;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using Brateria.DossierManager.Portal.Core.Documents.Services;
using Brateria.DossierManager.Portal.Documents.Components;

namespace Brateria.DossierManager.Portal.Documents.Pages;

[Route("/dossier/{DossierId:int}/similar/{DocumentId:guid}")]
[Authorize]
public class SimilarDocuments : ComponentBase, IDisposable
{
	/// <summary>
	/// Collapses a burst of non-Enter keystrokes into one delayed refresh; it is disposed together
	/// with the page.
	/// </summary>
	private readonly Debouncer _debouncer = new(300);

	/// <summary>
	/// Set by the reference capture in BuildRenderTree, so it stays null until the first render has
	/// completed; ChangeSortOrder returns quietly and RefreshDocuments throws while it is null.
	/// </summary>
	private DocumentTable<AllDocumentsTableActionBar>? _documentTable;

	[Inject] private Core.Documents.Services.IDocumentService DocumentService { get; init; } = null!;

	[Parameter] public Guid DocumentId { get; set; }

	[Parameter] public int DossierId { get; set; }

	/// <summary>
	/// Recomputed on each refresh: true when the search term is blank, which both disables the text
	/// filter and is passed to the table.
	/// </summary>
	public bool ShowHierarchy { get; set; } = true;

	[Inject] private NavigationManager NavigationManager { get; set; } = null!;

	/// <summary>
	/// Copied from the table's own sort state in ChangeSortOrder; RefreshDocuments keeps the
	/// filtered order and does not sort by these itself.
	/// </summary>
	[Parameter] public bool OrderAscending { get; set; } = true;
	[Parameter] public string? OrderByFieldName { get; set; }

	public string SearchTerm { get; set; } = string.Empty;

	/// <summary>
	/// Starts true so the table shows its loader until the first refresh finishes.
	/// </summary>
	private bool _documentsLoading = true;

	private int PageSize { get; set; } = 20;

	/// <summary>
	/// Holds the zero-based index of the last page rather than a page count, so valid PageNumber
	/// values run from 0 to TotalPages.
	/// </summary>
	private int TotalPages { get; set; }

	private int TotalDocuments { get; set; }

	private int PageNumber { get; set; }

	/// <summary>
	/// A delayed refresh reads SearchTerm when it runs, by which time the oninput binding has
	/// stored the typed text.
	/// </summary>
	private async Task HandleKeyDown(KeyboardEventArgs e)
	{
		if (e.Key == "Enter" || e.Key == "NumpadEnter")
		{
			await RefreshDocuments();
		}
		else
		{
			_debouncer.Debounce(async () => { await RefreshDocuments(); });
		}
	}

	/// <summary>
	/// Runs before the first render, so nothing can be loaded into the table here; that waits for
	/// OnAfterRenderAsync.
	/// </summary>
	protected override async Task OnInitializedAsync()
	{
		if (DocumentId != Guid.Empty)
		{
			await DocumentService.GetSimilarDocumentsById(DocumentId, DossierId);
		}
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		// Limited to the first render because RefreshDocuments itself triggers a re-render, which
		// would otherwise start another refresh.
		if (firstRender)
		{
			await RefreshDocuments();
		}

		await base.OnAfterRenderAsync(firstRender);
	}

	/// <summary>
	/// Called by the table after the user changes sorting; it copies the table's sort settings,
	/// then reloads.
	/// </summary>
	private async Task ChangeSortOrder()
	{
		if (_documentTable == null)
			return;

		OrderAscending = _documentTable.OrderAscending;
		OrderByFieldName = _documentTable.OrderByFieldName;

		await RefreshDocuments();
	}

	private async Task RefreshDocuments()
	{
		if (_documentTable == null) throw new InvalidOperationException("Ref to _documentTable is required!");

		_documentsLoading = true; // ✅ Show loader first

		// With an empty DocumentId nothing is fetched and the table keeps its previous rows, but
		// the loader is still cleared below.
		if (DocumentId != Guid.Empty)
		{
			ShowHierarchy = string.IsNullOrWhiteSpace(SearchTerm);
			var allDocuments = await DocumentService.GetSimilarDocumentsById(DocumentId, DossierId);
			// Keeps matches scoring 70 or more, plus the chosen document whatever its score, and
			// with a search term only those whose file name or comment holds it or whose number it
			// is. Because false sorts before true, the chosen document comes first, and the stable
			// OrderBy leaves the rest in service order.
			var term = SearchTerm?.Trim() ?? string.Empty;
			var visibleDocuments = allDocuments
				.Where(x => (x.SimilarityScore >= 70) || x.DocumentId == DocumentId)
				.Where(x => ShowHierarchy || x.FileName.Contains(term, StringComparison.OrdinalIgnoreCase)
				            || x.Comment?.Contains(term, StringComparison.OrdinalIgnoreCase) == true
				            || x.DossierDocumentId.ToString() == term)
				.OrderBy(doc => doc.DocumentId != DocumentId)
				.ToList();

			// Counted after filtering and before paging, so the pager reflects only visible
			// matches.
			TotalDocuments = visibleDocuments.Count;

			// Guards the division below against a zero or negative size.
			if (PageSize <= 0)
				PageSize = 20;

			// Example with size 20: 45 documents give 44 / 20 = 2 (pages 0–2), 40 give 39 / 20 =
			// 1, and 0 gives 0.
			TotalPages = TotalDocuments == 0 ? 0 : Math.Max(TotalDocuments - 1, 0) / PageSize;

			// Pulls the page back when a new search shrinks the list, e.g. page 2 with only 5
			// matches left becomes page 0.
			if (PageNumber > TotalPages)
				PageNumber = TotalPages;

			// Page 1 at size 20 skips 20 and takes items 20 through 39.
			var pageSlice = visibleDocuments
				.Skip(PageNumber * PageSize)
				.Take(PageSize)
				.ToList();

			// ✅ Pass the result into the DocumentTable
			_documentTable.LoadDocuments(pageSlice);
		}

		_documentsLoading = false; // ✅ Hide loader after docs are ready
		// InvokeAsync marshals the re-render onto the component's dispatcher, whichever context
		// started the refresh.
		await InvokeAsync(StateHasChanged);
	}

	/// <summary>
	/// Accepts "next", "previous" or a zero-based page number as text; any other string does
	/// nothing. TotalPages is recomputed from the last refresh's TotalDocuments.
	/// </summary>
	private async Task ChangePage(string direction)
	{
		if (PageSize <= 0)
			PageSize = 20;

		TotalPages = TotalDocuments == 0 ? 0 : Math.Max(TotalDocuments - 1, 0) / PageSize;

		if (direction == "next")
		{
			if (PageNumber < TotalPages) PageNumber++;
			else return; // Prevent unnecessary reloads

			await RefreshDocuments();
		}
		else if (direction == "previous")
		{
			if (PageNumber > 0) PageNumber--;
			else return; // Prevent unnecessary reloads

			await RefreshDocuments();
		}
		else if (int.TryParse(direction, out int page))
		{
			// A page beyond the range is clamped, e.g. "7" with TotalPages 2 becomes 2 and "-1"
			// becomes 0.
			PageNumber = Math.Clamp(page, 0, TotalPages);
			await RefreshDocuments();
		}
	}

	/// <summary>
	/// Ignores non-positive sizes and returns to page 0, since the old offset may lie past the end
	/// at the new size.
	/// </summary>
	private async Task ChangePageSize(int newSize)
	{
		if (newSize <= 0)
			return;

		PageSize = newSize;
		PageNumber = 0;
		await RefreshDocuments();
	}


	/// <summary>
	/// Only managed state is released; the debouncer is disposed when called from Dispose().
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			_debouncer?.Dispose();
		}
	}


	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// The sequence numbers are fixed constants that let the renderer match frames between renders,
	/// so each must stay unique and unchanged for its call site.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<PageTitle>(0);
		builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Vergelijkbare Documenten")));
		builder.CloseComponent();
		builder.AddMarkupContent(3, "\r\n");
		builder.AddMarkupContent(4, "<div class=\"col d-flex justify-content-start\"><h4 class=\"text-primary\">Vergelijkbare Documenten</h4></div>\r\n\t");

		builder.OpenElement(5, "div");
		builder.AddAttribute(6, "class", "container-fluid");
		builder.OpenElement(7, "div");
		builder.AddAttribute(8, "class", "row mt-3 mb-4");
		builder.AddMarkupContent(9, "<div class=\"col d-flex justify-content-start\"><h4 class=\"text-primary\"></h4></div>\r\n\t\t\t");

		builder.OpenElement(10, "div");
		builder.AddAttribute(11, "class", "col d-flex justify-content-center");
		builder.OpenElement(12, "div");
		builder.AddAttribute(13, "class", "col d-flex justify-content-center");

		builder.OpenElement(14, "input");
		builder.AddAttribute(15, "type", "text");
		builder.AddAttribute(16, "class", "form-control rounded-5 me-2");
		builder.AddAttribute(17, "id", "search");
		builder.AddAttribute(18, "placeholder", "Zoek...");
		builder.AddAttribute(19, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
		builder.AddAttribute(20, "value", BindConverter.FormatValue(SearchTerm));
		// Two-way binding: each input event writes SearchTerm, and SetUpdatesAttributeName marks
		// "value" as updated by that event so re-renders don't overwrite typing.
		builder.AddAttribute(21, "oninput", EventCallback.Factory.CreateBinder(this, value => SearchTerm = value, SearchTerm));
		builder.SetUpdatesAttributeName("value");
		builder.CloseElement();
		builder.AddMarkupContent(22, "\r\n\r\n\t\t\t\t\t");

		builder.OpenComponent<EvviviaButton>(23);
		builder.AddComponentParameter(24, "Radius", Radius.Rounded);
		builder.AddComponentParameter(25, "Type", ComponentLibrary.Styles.Type.Outline);
		builder.AddComponentParameter(26, "Colour", Colour.Primary);
		// Both the search button and the refresh button below call the same RefreshDocuments, so a
		// click applies the current search term.
		builder.AddComponentParameter(27, "OnButtonClick", EventCallback.Factory.Create(this, RefreshDocuments));
		builder.AddComponentParameter(28, "Icon", "bi-search me-0");
		builder.AddComponentParameter(29, "ToolTip", "Doorzoek documenten.");
		builder.CloseComponent();
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(30, "\r\n\t\t\t");

		builder.OpenElement(31, "div");
		builder.AddAttribute(32, "class", "col d-flex justify-content-end");
		builder.OpenComponent<EvviviaButton>(33);
		builder.AddComponentParameter(34, "Type", ComponentLibrary.Styles.Type.Outline);
		builder.AddComponentParameter(35, "Colour", Colour.Primary);
		builder.AddComponentParameter(36, "ButtonText", "Ververs");
		builder.AddComponentParameter(37, "OnButtonClick", EventCallback.Factory.Create(this, RefreshDocuments));
		builder.AddComponentParameter(38, "Icon", "bi-arrow-clockwise me-2");
		builder.AddComponentParameter(39, "ToolTip", "Ververs");
		builder.CloseComponent();
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(40, "\r\n\r\n");

		builder.OpenComponent<DocumentTable<AllDocumentsTableActionBar>>(41);
		// These parameters are sent again on each render, which is how the table learns the new
		// paging state after StateHasChanged.
		builder.AddComponentParameter(42, "IsLoading", _documentsLoading);
		builder.AddComponentParameter(43, "DossierId", DossierId);
		builder.AddComponentParameter(44, "ChangeSortOrderCallback", EventCallback.Factory.Create(this, ChangeSortOrder));
		builder.AddComponentParameter(45, "RefreshDocumentsCallBack", EventCallback.Factory.Create(this, RefreshDocuments));
		builder.AddComponentParameter(46, "ShowHierarchy", ShowHierarchy);
		builder.AddComponentParameter(47, "Similars", true);
		builder.AddComponentParameter(48, "PageNumber", PageNumber);
		builder.AddComponentParameter(49, "PageSize", PageSize);
		builder.AddComponentParameter(50, "TotalDocuments", TotalDocuments);
		builder.AddComponentParameter(51, "ChangePageCallBack", EventCallback.Factory.Create<string>(this, ChangePage));
		builder.AddComponentParameter(52, "ChangePageSizeCallBack", EventCallback.Factory.Create<int>(this, ChangePageSize));
		// This capture is what fills _documentTable for RefreshDocuments and ChangeSortOrder.
		builder.AddComponentReferenceCapture(53, reference => _documentTable = (DocumentTable<AllDocumentsTableActionBar>)reference);
		builder.CloseComponent();
	}
}
