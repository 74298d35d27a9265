/*
 * Renders a dossier page listing only documents that carry page comments, with search,
 * state/subset/tag filters, sorting and paging. User events (search keys, filter toggles, page or
 * page-size changes, table sort) update component state and then call RefreshDocuments.
 * RefreshDocuments queries DocumentService with OnlyWithPageComments set, reloads the filter
 * choices and pushes the results into the captured DocumentTable. Filter picks are kept as display
 * strings and translated into Filters (subset ids, enum states, tag copies) before each query. The
 * first load waits for OnAfterRenderAsync because the table reference exists only after the first
 * render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaButton;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.Organisms.DocumentFilterToolbar;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using Brateria.DossierManager.Portal.Common.Extensions;
using Brateria.DossierManager.Portal.Common.Toast;
using Brateria.DossierManager.Portal.Core.Documents.Services;
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;
using Brateria.DossierManager.Portal.Core.Extensions;
using Brateria.DossierManager.Portal.Core.Subsets.Services;
using Brateria.DossierManager.Portal.Core.Subsets.ViewModels;
using Brateria.DossierManager.Portal.Documents.Components;
using SearchParameters = Brateria.DossierManager.Portal.Core.Documents.ViewModels.SearchParameters;
using ButtonType = Brateria.DossierManager.Portal.ComponentLibrary.Styles.Type;

namespace Brateria.DossierManager.Portal.PageComments.Pages;

/// <summary>
/// The route accepts only an integer dossier id, and a user in any one of the listed roles may open
/// the page.
/// </summary>
[Route("/dossier/{DossierId:int}/comments-overview")]
[Authorize(Roles = "IsTenantAdministrator, IsTenantCoordinator, IsTenantHandler, IsReadOnly")]
public class CommentsDocuments : ComponentBase, IAsyncDisposable
{
    [Parameter] 
    public int DossierId { get; set; }
    
    [Parameter] 
    public string? OrderByFieldName { get; set; }
    
    [Parameter] 
    public bool OrderAscending { get; set; } = true;

    /// <summary>
    /// RefreshDocuments sets this back to true on every load, and it is passed to the table on each
    /// render.
    /// </summary>
    public bool ShowHierarchy { get; set; } = true;
    public string SearchTerm { get; set; } = "";
    
    /// <summary>
    /// Left unset until the first RefreshDocuments, which rebuilds it on every load and hands it to
    /// the table.
    /// </summary>
    public SearchParameters SearchParameters { get; set; }
    
    /// <summary>
    /// Used to turn selected subset names into ids and also passed to the document query.
    /// </summary>
    private List<SubsetListItemViewModel> AvailableSubsets { get; set; } = [];
    /// <summary>
    /// Holds the translated selections that the query reads: enum states, subset ids and tag names.
    /// </summary>
    private DocumentFilterViewModel Filters { get; set; } = new();
    private List<string> DropDownStates { get; set; } = [];
    private List<string> DropDownSubsets { get; set; } = [];
    private List<string> AvailableTags { get; set; } = [];

    private int TotalPages { get; set; }
    private int TotalDocuments { get; set; }

    /// <summary>
    /// Zero-based page index; RefreshDocuments lowers it to TotalPages when it exceeds the page
    /// count returned by the service.
    /// </summary>
    private int PageNumber { get; set; }
    private int PageSize { get; set; } = 20;

    /// <summary>
    /// Set by the reference capture in BuildRenderTree; RefreshDocuments throws while it is still
    /// null.
    /// </summary>
    private DocumentTable<AllDocumentsTableActionBar>? _documentTable;
    private bool _documentsLoading = true;

    /// <summary>
    /// Used by HandleKeyDown for keys other than Enter and disposed in DisposeAsync.
    /// </summary>
    private readonly Debouncer _debouncer = new(300);
    /// <summary>
    /// Selections are held as display strings; each Toggle method adds a value or removes it if
    /// already present.
    /// </summary>
    private readonly List<string> _selectedStates = [];
    private readonly List<string> _selectedSubsets = [];
    private readonly List<string> _selectedTags = [];
    /// <summary>
    /// Each icon class switches between the outline and the filled funnel depending on whether its
    /// filter has selections.
    /// </summary>
    private string _stateIcon { get; set; } = "bi-funnel me-2";
    private string _subsetIcon { get; set; } = "bi-funnel me-2";
    private string _tagIcon { get; set; } = "bi-funnel me-2";
    
    [Inject]
    protected IJSRuntime JSRuntime { get; set; }
    
    [Inject]
    protected NavigationManager NavigationManager { get; set; }
    
    [Inject]
    protected IDocumentService DocumentService { get; set; }
    
    [Inject]
    protected ISubsetService SubsetService { get; set; }
    
    [Inject]
    private ToastService? _toastService { get; set; }

    /// <summary>
    /// Rebuilt on every access, so each render reflects the current selections. A description that
    /// matches no DocumentState falls back to the enum's default value for its badge colour.
    /// </summary>
    private IReadOnlyCollection<DocumentFilterToolbarOption> StateFilterOptions => DropDownStates
        .Select(stateDescription =>
        {
            var state = Enum.GetValues<DocumentState>()
                .FirstOrDefault(s => s.GetDescription() == stateDescription);

            return new DocumentFilterToolbarOption
            {
                Value = stateDescription,
                Label = stateDescription,
                BadgeColour = state.GetColorAttribute(),
                IsSelected = IsChecked(stateDescription, _selectedStates)
            };
        })
        .ToList();

    /// <summary>
    /// Same projection as the state options, without a badge colour.
    /// </summary>
    private IReadOnlyCollection<DocumentFilterToolbarOption> SubsetFilterOptions => DropDownSubsets
        .Select(subset => new DocumentFilterToolbarOption
        {
            Value = subset,
            Label = subset,
            IsSelected = IsChecked(subset, _selectedSubsets)
        })
        .ToList();

    private IReadOnlyCollection<DocumentFilterToolbarOption> TagFilterOptions => AvailableTags
        .Select(tag => new DocumentFilterToolbarOption
        {
            Value = tag,
            Label = tag,
            IsSelected = IsChecked(tag, _selectedTags)
        })
        .ToList();
    
    /// <summary>
    /// The first load runs after the first render because the DocumentTable reference is captured
    /// only then. Tooltips are refreshed after the data is loaded.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await RefreshDocuments(true);
            await JSRuntime.InvokeVoidAsync("refreshTooltips");
            StateHasChanged();
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// Copies the sort field and direction from the table and reloads from the first page.
    /// </summary>
    private async Task ChangeSortOrder()
    {
        if (_documentTable is null)
        {
            return;
        }

        OrderAscending = _documentTable.OrderAscending;
        OrderByFieldName = _documentTable.OrderByFieldName;

        await RefreshDocuments(true);
    }

    /// <summary>
    /// Runs after every successful query. States are rebuilt from the enum, the subset name list is
    /// cleared and refilled in place, and the tag list is replaced with the dossier's used tags.
    /// </summary>
    private async Task LoadSubsetsTagsAndStates()
    {
        DropDownStates = GetDocumentStateDescriptions();

        var subsets = await SubsetService.GetSubsetsByDossierId(DossierId);
        AvailableSubsets = subsets.ToList();

        DropDownSubsets.Clear();
        foreach (var subset in AvailableSubsets)
        {
            DropDownSubsets.Add(subset.SubsetName);
        }

        var usedTags = await DocumentService.GetUsedTagsByDossierId(DossierId);
        AvailableTags = new List<string>(usedTags);
    }

    /// <summary>
    /// Central load routine called by every interaction; refreshPage true resets to the first page.
    /// </summary>
    private async Task RefreshDocuments(bool refreshPage = false)
    {
        // The loading flag is rendered before the fetch so the table can show its loading state.
        _documentsLoading = true;
        await InvokeAsync(StateHasChanged);

        if (refreshPage)
        {
            PageNumber = 0;
        }

        try
        {
            if (_documentTable is null)
            {
                // This exception is not handled by the catch below, so it propagates, but the
                // finally block still clears the loading flag.
                throw new InvalidOperationException("Ref to _documentTable is required!");
            }


            ShowHierarchy = true;
            
            SearchParameters = new SearchParameters
            {
                DossierId = DossierId,
                SubsetId = null,
                SearchTerm = SearchTerm,
                Filter = Filters,
                OnlyWithPageComments = true
            };
            
            // subsetId is null so documents from all subsets are searched; subset filtering comes
            // only from Filters.SelectedSubsets.
            var (documents, documentsTotal) = await DocumentService.GetDocumentsByDossierId(
                DossierId,
                subsetId: null,  
                OrderByFieldName,
                OrderAscending,
                SearchTerm,
                Filters.SelectedDocumentStates,
                Filters.SelectedSubsets,
                Filters.SelectedTags,
                AvailableSubsets,
                PageSize: PageSize,
                pageNumber: PageNumber,
                OnlyWithPageComments: true
            );
            
            TotalDocuments = documentsTotal.Total;
            TotalPages = documentsTotal.PageAmount;

            // Clamps a page index past the result count, for example PageNumber 5 with PageAmount
            // 3 becomes 3 and the query runs again. The nested call's result replaces this one, so
            // return skips loading the current results.
            if (TotalPages >= 0 && TotalPages < PageNumber)
            {
                PageNumber = TotalPages;
                await RefreshDocuments();
                return;
            }

            await LoadSubsetsTagsAndStates();

            _documentTable.LoadDocuments(documents.ToList());
        }
        catch (HttpRequestException ex)
        {
            // Only a 403 shows a warning toast and navigates to the base URI; other HTTP status
            // codes are caught without any message.
            if (ex.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                _toastService?.OpenWarningToast("Er zijn mogelijk meerdere omgevingen actief. Sluit deze eerst en probeer het daarna opnieuw.",
                    "Je kunt dit dossier nu niet openen. ");
                NavigationManager.NavigateTo(NavigationManager.BaseUri, forceLoad: false, replace: false);
            }
        }
        finally
        {
            _documentsLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Accepts "next", "previous" or a page number as text. "next" stops at TotalPages and
    /// "previous" stops at 0. A numeric string such as "3" jumps straight to index 3, and a value
    /// beyond the page count is clamped by RefreshDocuments.
    /// </summary>
    private async Task ChangePage(string direction)
    {
        if (direction == "next")
        {
            if (PageNumber == TotalPages)
                return;
            PageNumber++;
            await RefreshDocuments();
        }

        if (direction == "previous")
        {
            if (PageNumber == 0)
                return;
            PageNumber--;
            await RefreshDocuments();
        }

        // "next" and "previous" never parse as integers, so only one branch runs per call.
        if (int.TryParse(direction, out int pageNr))
        {
            PageNumber = pageNr;
            await RefreshDocuments();
        }
    }

    /// <summary>
    /// Returns to the first page because the old index may not exist at the new size.
    /// </summary>
    private async Task ChangePageSize(int newSize)
    {
        PageSize = newSize;
        PageNumber = 0;
        await RefreshDocuments();
    }

    /// <summary>
    /// Enter does not change the text, so the immediate refresh uses the SearchTerm already set by
    /// the oninput binding. Other keys go through the debouncer.
    /// </summary>
    private async Task HandleKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter" || e.Key == "NumpadEnter")
        {
            await RefreshDocuments(true);
        }
        else
        {
            _debouncer.Debounce(async () =>
            {
                await RefreshDocuments(true);
            });
        }
    }

    /// <summary>
    /// List.Remove returns false when the value was absent, which turns the remove-or-add into a
    /// toggle. Filters are translated before the reload from page 0.
    /// </summary>
    private async Task ToggleState(string state)
    {
        if (!_selectedStates.Remove(state))
        {
            _selectedStates.Add(state);
        }

        HandleStateFilterChanged(_selectedStates);
        await RefreshDocuments(true);
    }

    private async Task ClearStateFilters()
    {
        _selectedStates.Clear();
        HandleStateFilterChanged(_selectedStates);
        await RefreshDocuments(true);
    }

    private async Task ToggleSubset(string subset)
    {
        if (!_selectedSubsets.Remove(subset))
        {
            _selectedSubsets.Add(subset);
        }

        HandleSubsetFilterChanged(_selectedSubsets);
        await RefreshDocuments(true);
    }
    /// <summary>
    /// Same pattern as ClearStateFilters for subsets.
    /// </summary>
    private async Task ClearSubsetFilters()
    {
        _selectedSubsets.Clear();
        HandleSubsetFilterChanged(_selectedSubsets);
        await RefreshDocuments(true);
    }

    /// <summary>
    /// Tags use the same remove-or-add toggle as states and subsets.
    /// </summary>
    private async Task ToggleTag(string tag)
    {
        if (!_selectedTags.Remove(tag))
        {
            _selectedTags.Add(tag);
        }

        HandleTagFilterChanged(_selectedTags);
        await RefreshDocuments(true);
    }
    
    /// <summary>
    /// Clears all tag selections, resets the icon and reloads from page 0.
    /// </summary>
    private async Task ClearTagFilters()
    {
        _selectedTags.Clear();
        HandleTagFilterChanged(_selectedTags);
        await RefreshDocuments(true);
    }

    /// <summary>
    /// Maps names to ids through AvailableSubsets, so a name no longer present there is silently
    /// dropped from the filter.
    /// </summary>
    private void HandleSubsetFilterChanged(List<string> selectedSubsetNames)
    {
        var selectedIds = AvailableSubsets
            .Where(subset => selectedSubsetNames.Contains(subset.SubsetName))
            .Select(subset => subset.Id)
            .ToList();

        // The icon counts matched ids rather than selected names, so unmatched selections leave
        // the outline funnel.
        _subsetIcon = selectedIds.Count > 0 ? "bi-funnel-fill me-2" : "bi-funnel me-2";

        Filters.SelectedSubsets = selectedIds;
    }

    /// <summary>
    /// Descriptions with no matching enum value are dropped. Exactly one state adds its colour
    /// class to the icon, several give a plain filled funnel, and none give the outline funnel.
    /// </summary>
    private void HandleStateFilterChanged(List<string> selectedDescriptions)
    {
        var selectedStates = Enum.GetValues<DocumentState>()
            .Where(state => selectedDescriptions.Contains(state.GetDescription()))
            .ToList();

        if (selectedStates.Count == 1)
        {
            var state = selectedStates.Single();
            var color = state.GetColorAttribute();
            _stateIcon = $"bi-funnel-fill me-2 status-filter {color}";
        }
        else if (selectedStates.Count > 1)
        {
            _stateIcon = "bi-funnel-fill me-2";
        }
        else
        {
            _stateIcon = "bi-funnel me-2";
        }

        Filters.SelectedDocumentStates = selectedStates;
    }

    /// <summary>
    /// The spread builds a new list, so later toggles on _selectedTags do not change Filters until
    /// this runs again.
    /// </summary>
    private void HandleTagFilterChanged(List<string> selectedTagNames)
    {
        _tagIcon = selectedTagNames.Count > 0 ? "bi-funnel-fill me-2" : "bi-funnel me-2";
        Filters.SelectedTags = [.. selectedTagNames];
    }

    /// <summary>
    /// Returns one description per DocumentState value, in Enum.GetValues order.
    /// </summary>
    private static List<string> GetDocumentStateDescriptions()
    {
        var states = Enum.GetValues<DocumentState>();
        return states.Select(state => state.GetDescription()).ToList();
    }

    private static bool IsChecked(string item, List<string> selectedItems) => selectedItems.Contains(item);

    /// <summary>
    /// Disposes the debouncer and asks the browser to clean up tooltips through the
    /// InvokeVoidSafeAsync extension.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _debouncer.Dispose();
        await JSRuntime.InvokeVoidSafeAsync("cleanupTooltips");
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Hand-written render tree; sequence numbers are constant literals so Blazor's diffing can
    /// match elements between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.AddContent(2, "Documenten met opmerkingen");
        }));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "page-container");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "row mt-3 mb-2 sticky top");
        builder.AddMarkupContent(7, "<div class=\"col d-flex justify-content-start\"><h4 class=\"text-primary\">Opmerkingen</h4></div>");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "col d-flex justify-content-center");

        builder.OpenElement(10, "input");
        builder.AddAttribute(11, "type", "text");
        builder.AddAttribute(12, "class", "form-control rounded-5 me-2");
        builder.AddAttribute(13, "id", "search");
        builder.AddAttribute(14, "placeholder", "Zoek...");
        builder.AddAttribute(15, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
        // The value attribute, the oninput binder and SetUpdatesAttributeName together form a
        // two-way binding of the search box to SearchTerm.
        builder.AddAttribute(16, "value", BindConverter.FormatValue(SearchTerm));
        builder.AddAttribute(17, "oninput", EventCallback.Factory.CreateBinder(this, value => SearchTerm = value, SearchTerm));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        builder.OpenComponent<EvviviaButton>(18);
        // The search button reloads from the first page with the current SearchTerm.
        builder.AddComponentParameter(19, "OnButtonClick", EventCallback.Factory.Create(this, () => RefreshDocuments(true)));
        builder.AddComponentParameter(20, "Colour", Colour.Primary);
        builder.AddComponentParameter(21, "Radius", Radius.Round);
        builder.AddComponentParameter(22, "Type", ButtonType.Icon);
        builder.AddComponentParameter(23, "ToolTip", "Doorzoek documenten");
        builder.AddComponentParameter(24, "Icon", "bi-search");
        builder.CloseComponent();

        builder.CloseElement();
        builder.AddMarkupContent(25, "<div class=\"col\"></div>");
        builder.CloseElement();

        // The toolbar gets freshly computed option lists and icons on each render and reports
        // toggles and clears through the callbacks below.
        builder.OpenComponent<DocumentFilterToolbar>(26);
        builder.AddComponentParameter(27, "StateOptions", StateFilterOptions);
        builder.AddComponentParameter(28, "SubsetOptions", SubsetFilterOptions);
        builder.AddComponentParameter(29, "TagOptions", TagFilterOptions);
        builder.AddComponentParameter(30, "StateIcon", _stateIcon);
        builder.AddComponentParameter(31, "SubsetIcon", _subsetIcon);
        builder.AddComponentParameter(32, "TagIcon", _tagIcon);
        builder.AddComponentParameter(33, "StateToggled", EventCallback.Factory.Create<string>(this, ToggleState));
        builder.AddComponentParameter(34, "SubsetToggled", EventCallback.Factory.Create<string>(this, ToggleSubset));
        builder.AddComponentParameter(35, "TagToggled", EventCallback.Factory.Create<string>(this, ToggleTag));
        builder.AddComponentParameter(36, "ClearStateFilters", EventCallback.Factory.Create(this, ClearStateFilters));
        builder.AddComponentParameter(37, "ClearSubsetFilters", EventCallback.Factory.Create(this, ClearSubsetFilters));
        builder.AddComponentParameter(38, "ClearTagFilters", EventCallback.Factory.Create(this, ClearTagFilters));
        builder.CloseComponent();

        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "row mb-3 mt-3 flex-grow-1 mx-0 scrollable-table");
        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "col");

        // The table receives loading, paging and search state as parameters and reports sort, page
        // and page-size changes back through callbacks. RefreshDocumentsCallBack keeps the current
        // page.
        builder.OpenComponent<DocumentTable<AllDocumentsTableActionBar>>(43);
        builder.AddComponentParameter(44, "IsLoading", _documentsLoading);
        builder.AddComponentParameter(45, "DossierId", DossierId);
        builder.AddComponentParameter(46, "ChangeSortOrderCallback", EventCallback.Factory.Create(this, ChangeSortOrder));
        builder.AddComponentParameter(47, "RefreshDocumentsCallBack", EventCallback.Factory.Create(this, () => RefreshDocuments()));
        builder.AddComponentParameter(48, "ShowHierarchy", ShowHierarchy);
        builder.AddComponentParameter(49, "IsCommentPage", true);
        builder.AddComponentParameter(50, "PageNumber", PageNumber);
        builder.AddComponentParameter(51, "TotalDocuments", TotalDocuments);
        builder.AddComponentParameter(52, "SearchParameters", SearchParameters);
        builder.AddComponentParameter(53, "ChangePageCallBack", EventCallback.Factory.Create<string>(this, ChangePage));
        builder.AddComponentParameter(54, "ChangePageSizeCallBack", EventCallback.Factory.Create<int>(this, ChangePageSize));
        builder.AddComponentParameter(55, "PageSize", PageSize);
        // Captures the table instance that RefreshDocuments loads documents into and
        // ChangeSortOrder reads sort state from.
        builder.AddComponentReferenceCapture(56, reference => _documentTable = (DocumentTable<AllDocumentsTableActionBar>)reference);
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
