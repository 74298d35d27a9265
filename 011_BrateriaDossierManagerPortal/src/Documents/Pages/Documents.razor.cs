/*
 * Shows the documents of one dossier as a Blazor page with a render tree built by hand. The page
 * offers a search box, multi-select filters for state, subset and tag, paging, sorting, an
 * optional compare button and an ask/reply dialog. Loading starts after the first render, because
 * RefreshDocuments needs the DocumentTable reference captured in BuildRenderTree. Each load
 * queries IDocumentService, reloads the filter options and pushes the rows into that table. Filter
 * checkboxes update private selection lists, and these go through _filterActions into Filters
 * before a reload from the first page.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Common.Extensions;
using Brateria.DossierManager.Portal.Common.Toast;
using Brateria.DossierManager.Portal.Core.Constants;
using Brateria.DossierManager.Portal.Core.Documents.Services;
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;
using Brateria.DossierManager.Portal.Core.Dossiers.Services;
using Brateria.DossierManager.Portal.Core.Extensions;
using Brateria.DossierManager.Portal.Core.Subsets.Services;
using Brateria.DossierManager.Portal.Core.Subsets.ViewModels;
using Brateria.DossierManager.Portal.Documents.Components;
using Brateria.DossierManager.Portal.ComponentLibrary;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaButton;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using System.Net;
using ButtonType = Brateria.DossierManager.Portal.ComponentLibrary.Styles.Type;

namespace Brateria.DossierManager.Portal.Documents.Pages
{
    [Route("/dossier/{DossierId:int}/documents")]
    [Authorize(Roles = "IsTenantAdministrator, IsTenantCoordinator, IsTenantHandler, IsReadOnly")]
    public class Documents : ComponentBase, IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// Route value that scopes every service call, navigation and dialog on this page.
        /// </summary>
        [Parameter] public int DossierId { get; set; }
        /// <summary>
        /// Sort field passed to GetDocumentsByDossierId. It stays null until ChangeSortOrder copies
        /// it from the table.
        /// </summary>
        [Parameter] public string OrderByFieldName { get; set; } = null!;
        [Parameter] public bool OrderAscending { get; set; } = true;

        /// <summary>
        /// Assigned by the reference capture in BuildRenderTree, so it is null until the first
        /// render has finished.
        /// </summary>
        private DocumentTable<AllDocumentsTableActionBar> _documentTable = null!;
        public SearchParameters? SearchParameters { get; set; }
        public bool ShowHierarchy { get; set; } = true;
        public string SearchTerm { get; set; } = "";

        private int TotalPages { get; set; }
        private int TotalDocuments { get; set; }
        private int PageNumber { get; set; }
        
        /// <summary>
        /// Holds the active selections as service-level values: state enum values, subset ids and
        /// tag strings. The same instance is sent to the service and, inside SearchParameters, to
        /// the table.
        /// </summary>
        private DocumentFilterViewModel Filters { get; set; } = new DocumentFilterViewModel();
        /// <summary>
        /// Reloaded on every successful load. It is used to turn selected subset names into ids and
        /// is also passed to the service.
        /// </summary>
        private List<SubsetListItemViewModel> AvailableSubsets { get; set; } = [];
        private List<string> DropDownSubsets { get; set; } = [];
        private List<string> DropDownStates { get; set; } = [];
        private List<string> AvailableTags { get; set; } = [];
        private int PageSize { get; set; } = 20;
        /// <summary>
        /// Starts true so the table shows its loading state until the first load in
        /// OnAfterRenderAsync finishes.
        /// </summary>
        private bool _documentsLoading = true;
        private readonly Debouncer _debouncer = new(300);
        /// <summary>
        /// Set at construction, so a refresh-button click within five seconds of the page being
        /// created is ignored by DebouncedRefreshDocuments.
        /// </summary>
        private DateTime _lastRefresh = DateTime.UtcNow;

        /// <summary>
        /// Maps a filter key to the handler that turns the selected display strings into Filters
        /// values. HandleFilterChangedAsync ignores any other key.
        /// </summary>
        private readonly Dictionary<string, Action<List<object>>> _filterActions;
        /// <summary>
        /// CSS classes for the three filter buttons. They switch between the outline and filled
        /// funnel icons when a selection exists.
        /// </summary>
        private string _stateIcon { get; set; } = "bi-funnel me-2";
        private string _subsetIcon { get; set; } = "bi-funnel me-2";
        private string _tagIcon { get; set; } = "bi-funnel me-2";

        [Inject] private ToastService? _toastService { get; set; }
        [Inject] protected IJSRuntime JSRuntime { get; set; } = null!;
        [Inject] protected NavigationManager NavigationManager { get; set; } = null!;
        [Inject] protected IDocumentService DocumentService { get; set; } = null!;
        [Inject] protected IDossierService DossierService { get; set; } = null!;
        [Inject] protected ISubsetService SubsetService { get; set; } = null!;
        [Inject] private DialogService? _dialogService { get; set; }
        [Inject] private IConfiguration Configuration { get; set; } = null!;
        [Inject] private ILogger<Documents> Logger { get; set; } = null!;

        /// <summary>
        /// Selections kept as the strings shown in the dropdowns: state descriptions, subset names
        /// and tags. RenderFilterOption reads them to decide which checkboxes are ticked.
        /// </summary>
        private readonly List<string> _selectedStates = new(),
            _selectedSubsets = new(),
            _selectedTags = new();

        public Documents()
        {
            _filterActions = new Dictionary<string, Action<List<object>>>
            {
                { "State", items => HandleStateFilterChangedAsync(items) },
                { "Subset", items => HandleSubsetFilterChangedAsync(items) },
                { "Tag", items => HandleTagFilterChangedAsync(items) }
            };
        }
        
        private AskReplyDialog? _askReplyDialog;
        private bool _compareReady = false;
        /// <summary>
        /// Set when a load fails with a non-Forbidden HTTP error and cleared on success, so that a
        /// run of consecutive failures raises only one toast.
        /// </summary>
        private bool _lastLoadFailed;
        /// <summary>
        /// Read from the "EnableElastic" setting. GetValue&lt;bool&gt; yields false when the key is
        /// absent, and then the compare button is not rendered at all.
        /// </summary>
        private bool _elasticEnabled;
        
        protected override void OnInitialized()
        {
            _elasticEnabled = Configuration.GetValue<bool>("EnableElastic");
        }
        
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The first load waits for the first render because _documentTable only exists after
            // the reference capture has run. The tooltip refresh and StateHasChanged then pick up
            // the loaded state.
            if (firstRender)
            {
                await RefreshDocuments(true);
                await JSRuntime.InvokeVoidAsync("refreshTooltips");
                StateHasChanged();
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        private void GoToAddDocuments()
        {
            NavigationManager.NavigateTo(PageRouteConstants.DossierDocumentsUploadRouteWithId(DossierId));
        }

        private async Task ChangeSortOrder()
        {
            // Copies the table's current sort settings into the parameters used by
            // RefreshDocuments, then reloads from page 0.
            if (_documentTable == null) return;
            OrderAscending = _documentTable.OrderAscending;
            OrderByFieldName = _documentTable.OrderByFieldName;

            await RefreshDocuments(true);
        }

        private async Task LoadSubsetsTagsAndStates()
        {
            // Rebuilds all three dropdown sources. States come from the enum, subsets from the
            // dossier's subsets and tags from those used in the dossier.
            DropDownStates = GetDocumentStateDescriptions();

            var subsets = await SubsetService.GetSubsetsByDossierId(DossierId);
            AvailableSubsets = subsets.ToList();
            // Cleared and refilled in place, not replaced, so the list keeps the same instance.
            DropDownSubsets.Clear();
            foreach (var subset in AvailableSubsets)
            {
                DropDownSubsets.Add(subset.SubsetName);
            }

            var tags = await DocumentService.GetUsedTagsByDossierId(DossierId);
            AvailableTags = new List<string>(tags);
        }

        private async Task RefreshDocuments(bool refreshPage = false)
        {
            // Marks the page as loading and re-renders before the service call. InvokeAsync puts
            // the render on the component's dispatcher, so this also works when called from the
            // debouncer callback.
            _documentsLoading = true;
            await InvokeAsync(StateHasChanged);

            // With refreshPage true the load starts at page 0, as it does for search, filter and
            // sort changes.
            if (refreshPage)
                PageNumber = 0;

            try
            {
                // This exception is not caught below. It leaves the method after the finally block
                // has cleared the loading flag.
                if (_documentTable == null)
                    throw new InvalidOperationException("Ref to _documentTable is required!");

                ShowHierarchy = true;
                // Rebuilt on every load so the table receives the current dossier, search term and
                // filters. SubsetId is always null on this all-documents page.
                SearchParameters = new SearchParameters
                {
                    DossierId = DossierId,
                    SubsetId = null,
                    SearchTerm = SearchTerm,
                    Filter = Filters
                };

                var (filteredDocuments, pageModel) = await DocumentService.GetDocumentsByDossierId(
                    dossierId: DossierId,
                    subsetId: null,
                    sortField: OrderByFieldName,
                    sortAscending: OrderAscending,
                    searchTerm: SearchTerm,
                    states: Filters.SelectedDocumentStates,
                    selectedSubsets: Filters.SelectedSubsets,
                    selectedTags: Filters.SelectedTags,
                    availableSubsets: AvailableSubsets,
                    PageSize: PageSize,
                    pageNumber: PageNumber
                );
                TotalDocuments = pageModel.Total;
                TotalPages = pageModel.PageAmount;

                // Clamps a page number past the end. For example, if PageNumber is 5 and
                // PageAmount comes back as 3, PageNumber becomes 3 and the load runs again without
                // resetting to 0. The outer call then returns, and its finally block still clears
                // the loading flag.
                if (TotalPages >= 0 && TotalPages < PageNumber)
                {
                    PageNumber = TotalPages;
                    await RefreshDocuments(false);
                    return;
                }

                // Filter options are reloaded after every successful page load, so tags or subsets
                // added elsewhere show up without reopening the page.
                await LoadSubsetsTagsAndStates();

                _lastLoadFailed = false;

                // Compare readiness is recomputed for every loaded page, so start from not ready.
                if (_compareReady)
                {
                    _compareReady = false;
                    await JSRuntime.InvokeVoidAsync("refreshTooltips");
                }

                // A null or empty result still clears the table, and _compareReady stays false
                // because it was reset above.
                if (filteredDocuments == null || filteredDocuments.Count == 0)
                {
                    _documentTable.LoadDocuments(new List<DocumentListItemViewModel>());
                    return;
                }

                _documentTable.LoadDocuments(filteredDocuments.ToList());
                // Compare becomes available when at least two documents on the current page are in
                // one of these states (this system's states of a document past processing). Only the
                // returned page is counted, not the whole dossier.
                if (filteredDocuments.Count(doc => doc.State == DocumentState.New ||
                                                   doc.State == DocumentState.ValidationReady ||
                                                   doc.State == DocumentState.Validating ||
                                                   doc.State == DocumentState.Saved ||
                                                   doc.State == DocumentState.Anonymized || doc.State == DocumentState.Locked) >= 2)
                {
                    _compareReady = true;
                    await JSRuntime.InvokeVoidAsync("refreshTooltips");
                }
            }
            catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.Forbidden)
            {
                _toastService?.OpenWarningToast("Er zijn mogelijk meerdere omgevingen actief. Sluit deze eerst en probeer het daarna opnieuw.", "Je kunt dit dossier nu niet openen. ");
                NavigationManager.NavigateTo(NavigationManager.BaseUri);
            }
            catch (HttpRequestException ex)
            {
                // Any other HTTP failure is logged each time, but the toast is shown only for the
                // first failure in a row.
                Logger.LogWarning(ex, "Failed to load documents for dossier {DossierId} (status {StatusCode}).", DossierId, ex.StatusCode);
                if (!_lastLoadFailed)
                {
                    _toastService?.OpenWarningToast("Het laden van de documenten is mislukt. Probeer het opnieuw.", "Laden mislukt");
                }
                _lastLoadFailed = true;
            }
            finally
            {
                // Runs on every path, including the early returns, so the table never stays stuck
                // in its loading state.
                _documentsLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task DebouncedRefreshDocuments(bool refreshPage = false)
        {
            // Throttles rather than delays. A click reloads only when at least five seconds have
            // passed since the last accepted click or since construction. With clicks at 3 s, 6 s
            // and 8 s after construction, only the 6 s click reloads, and it keeps the current
            // page.
            var now = DateTime.UtcNow;
            if ((now - _lastRefresh).TotalSeconds >= 5)
            {
                _lastRefresh = now;
                await RefreshDocuments(refreshPage);
            }
        }

        private async Task ChangePage(string direction)
        {
            // direction is "next", "previous" or a page number as text. Pages count from 0, and
            // "next" stops once PageNumber equals TotalPages.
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

            // A numeric string such as "3" sets the page directly. Its range is left to the clamp
            // in RefreshDocuments.
            if (int.TryParse(direction, out var newPage))
            {
                PageNumber = newPage;
                await RefreshDocuments();
            }
        }

        private async Task ChangePageSize(int newSize)
        {
            // A new page size restarts at page 0, because the old page index would point to
            // different rows.
            PageSize = newSize;
            PageNumber = 0;
            await RefreshDocuments();
        }

        // - Handle persistent multi=select filters
        private async Task HandleFilterChangedAsync<T>(string filterType, List<T> selectedItems)
        {
            // The selection is boxed to List<object> to fit the dictionary's handler type. The
            // reload from page 0 happens only when the key is known.
            if (_filterActions.TryGetValue(filterType, out var action))
            {
                action(selectedItems.Cast<object>().ToList());
                await RefreshDocuments(true);
            }
        }

        private void HandleSubsetFilterChangedAsync(List<object> selectedSubsetNames)
        {
            // Turns selected subset names into ids through AvailableSubsets. A name with no match
            // is dropped, and if two subsets share a name, both ids are selected.
            var selectedNames = selectedSubsetNames.Cast<string>().ToList();
            var selectedSubsetIds = AvailableSubsets
                .Where(subset => selectedNames.Contains(subset.SubsetName))
                .Select(subset => subset.Id)
                .ToList();

            if (selectedSubsetIds.Count > 0)
            {
                _subsetIcon = "bi-funnel-fill me-2";
            }
            else
            {
                _subsetIcon = "bi-funnel me-2";
            }

            Filters.SelectedSubsets = selectedSubsetIds;
        }

        private void HandleStateFilterChangedAsync(List<object> selectedDescriptions)
        {
            var selectedNames = selectedDescriptions.Cast<string>().ToList();
            // Finds every enum value whose description is among the selected strings, so the
            // filter depends on descriptions being distinct and matching exactly.
            var selectedStates = Enum.GetValues<DocumentState>()
                .Where(state => selectedNames.Contains(state.GetDescription()))
                .ToList();
            // With exactly one state, the funnel takes that state's colour class. With several it
            // is plainly filled, and with none it is the outline icon.
            if (selectedStates.Count == 1)
            {
                var state = selectedStates.SingleOrDefault();
                var colorAttribute = state.GetColorAttribute();
                _stateIcon = "bi-funnel-fill me-2 status-filter " + colorAttribute;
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

        private void HandleTagFilterChangedAsync(List<object> selectedTagNames)
        {
            // Tags are used as they are, since the service filters on the tag strings themselves.
            var selectedTags = selectedTagNames.Cast<string>().ToList();
            if (selectedTags.Count > 0)
            {
                _tagIcon = "bi-funnel-fill me-2";
            }
            else
            {
                _tagIcon = "bi-funnel me-2";
            }

            Filters.SelectedTags = selectedTags;
        }

        private static List<string> GetDocumentStateDescriptions()
        {
            // Returns the description of every DocumentState value in enum order. No value is left
            // out of the state dropdown.
            var values = Enum.GetValues<DocumentState>();
            var validValues = values;

            return validValues.Select(state => state.GetDescription()).ToList();
        }

        // - Keydown handlers
        private async Task HandleKeyDown(KeyboardEventArgs e)
        {
            // Enter reloads at once from page 0. Any other key passes the reload to _debouncer, so
            // typing does not start a request per keystroke.
            if (e.Key == "Enter" || e.Key == "NumpadEnter")
            {
                await RefreshDocuments(true);
            }
            else
            {
                _debouncer.Debounce(async () =>
                {
                    // Failures in the deferred reload, including the missing-table exception, are
                    // logged as warnings instead of leaving the lambda.
                    try
                    {
                        await RefreshDocuments(true);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(ex, "Debounced document refresh failed for dossier {DossierId}.", DossierId);
                    }
                });
            }
        }

        private async void ToggleState(string state)
        {
            // Remove returns false when the item was absent, so one call either deselects or
            // selects, which makes the list behave like a set. A copy of the list is passed on to
            // the filter handler.
            if (!_selectedStates.Remove(state))
            {
                _selectedStates.Add(state);
            }

            await HandleFilterChangedAsync("State", _selectedStates.Cast<object>().ToList());
        }

        private async void ClearStateFilters()
        {
            // Clearing reuses the same path with an empty list. The handler then resets the icon
            // to the outline funnel and empties the Filters entry before reloading.
            _selectedStates.Clear();

            await HandleFilterChangedAsync("State", _selectedStates.Cast<object>().ToList());
        }

        private async void ToggleTag(string tag)
        {
            if (!_selectedTags.Remove(tag))
            {
                _selectedTags.Add(tag);
            }

            await HandleFilterChangedAsync("Tag", _selectedTags.Cast<object>().ToList());
        }

        private async void ToggleSubset(string subset)
        {
            if (!_selectedSubsets.Remove(subset))
            {
                _selectedSubsets.Add(subset);
            }

            await HandleFilterChangedAsync("Subset", _selectedSubsets.Cast<object>().ToList());
        }

        private async void ClearSubsetFilters()
        {
            _selectedSubsets.Clear();

            await HandleFilterChangedAsync("Subset", _selectedSubsets.Cast<object>().ToList());
        }

        private async void ClearTagFilters()
        {
            _selectedTags.Clear();

            await HandleFilterChangedAsync("Tag", _selectedTags.Cast<object>().ToList());
        }

        private static bool IsChecked(string item, List<string> selectedItems)
        {
            return selectedItems.Contains(item);
        }

        private async Task HandleCompareDocuments()
        {
            // _compareReady also greys out the button through its wrapper class. This check keeps
            // the dialog closed when a click arrives anyway.
            if (_compareReady)
            {
                await CompareDocumentsDialog();
            }
        }

        private async Task CompareDocumentsDialog()
        {
            // Needs the dialog reference to be registered on the dialog service first. DossierId
            // is set only for the duration of the call and reset to null afterwards.
            if (_dialogService.CompareDocumentsDialog == null)
                throw new InvalidOperationException("Ref to CompareDocumentsDialog is required!");

            _dialogService.DossierId = DossierId;

            await _dialogService.CompareDocuments(true);

            _dialogService.DossierId = null;
        }

        private async Task OpenAskReplyDialog()
        {
            // Gives the service the dialog instance captured in BuildRenderTree, plus the dossier
            // id for this call, and clears the id once AskReply has completed.
            if (_dialogService == null)
                return;
                
            _dialogService.AskReplyDialog = _askReplyDialog;
            _dialogService.DossierId = DossierId;

            await _dialogService.AskReply(true);

            _dialogService.DossierId = null;
        }

        private async Task OnAskReplyDialogClose()
        {
            if (_dialogService == null)
                return;
                
            // ShowAskReplyDialog feeds the dialog's IsVisible parameter, so setting it to null
            // closes the dialog. The reload then keeps the current page.
            _dialogService.ShowAskReplyDialog = null;
            await RefreshDocuments();
        }

        protected virtual void Dispose(bool disposing)
        {
            // Standard dispose pattern. Only the managed _debouncer needs releasing when disposing
            // is true.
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
        /// The async path also asks the browser script to clean up its tooltips. Dispose(bool) is
        /// not called here, so the debouncer is disposed directly.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            _debouncer.Dispose();
            await JSRuntime.InvokeVoidSafeAsync("cleanupTooltips");
            GC.SuppressFinalize(this);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed constants so the renderer can diff elements between
            // renders. Conditional blocks such as the compare button keep their own numbers
            // whether or not they are rendered.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(0, "Documents")));
            builder.CloseComponent();

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "page-container");

            // - Header with search and actions
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "row mt-3 mb-2 sticky top");
            builder.AddMarkupContent(6, "<div class=\"col d-flex justify-content-start\"><h4 class=\"text-primary\">Alle documenten</h4></div>");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "col d-flex justify-content-center");
            builder.OpenElement(9, "input");
            builder.AddAttribute(10, "type", "text");
            builder.AddAttribute(11, "class", "form-control rounded-5 me-2");
            builder.AddAttribute(12, "id", "search");
            builder.AddAttribute(13, "placeholder", "Zoek...");
            builder.AddAttribute(14, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
            // Manual two-way binding: value shows SearchTerm, and oninput writes each change back.
            // SetUpdatesAttributeName tells the renderer that the binder keeps the input's value
            // attribute up to date.
            builder.AddAttribute(15, "value", BindConverter.FormatValue(SearchTerm));
            builder.AddAttribute(16, "oninput", EventCallback.Factory.CreateBinder(this, value => SearchTerm = value, SearchTerm));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenComponent<EvviviaButton>(17);
            // The search button reloads while keeping the current page, unlike Enter in the search
            // box, which resets to page 0.
            builder.AddComponentParameter(18, "OnButtonClick", EventCallback.Factory.Create(this, () => RefreshDocuments()));
            builder.AddComponentParameter(19, "Colour", Colour.Primary);
            builder.AddComponentParameter(20, "Radius", Radius.Rounded);
            builder.AddComponentParameter(21, "Type", ButtonType.Icon);
            builder.AddComponentParameter(22, "ToolTip", "Doorzoek documenten");
            builder.AddComponentParameter(23, "Icon", "bi-search");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "col d-flex justify-content-end gap-2");

            // Only users in the IsGlobalAdmin role see the ask/reply button, on top of the roles
            // the page itself requires.
            builder.OpenComponent<AuthorizeView>(26);
            builder.AddComponentParameter(27, "Roles", "IsGlobalAdmin");
            builder.AddAttribute(28, "ChildContent", (RenderFragment<AuthenticationState>)(context => askBuilder =>
            {
                askBuilder.OpenComponent<EvviviaButton>(0);
                askBuilder.AddComponentParameter(1, "OnButtonClick", EventCallback.Factory.Create(this, OpenAskReplyDialog));
                askBuilder.AddComponentParameter(2, "Colour", Colour.Primary);
                askBuilder.AddComponentParameter(3, "Type", ButtonType.Outline);
                askBuilder.AddComponentParameter(4, "ToolTip", "Zoek in Documenten");
                askBuilder.AddComponentParameter(5, "ButtonText", "Zoek in Documenten");
                askBuilder.AddComponentParameter(6, "Icon", "bi-chat-dots");
                askBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            if (_elasticEnabled)
            {
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "tooltip-wrapper");
                builder.AddAttribute(31, "data-bs-toggle", "tooltip");
                builder.AddAttribute(32, "data-bs-placement", "top");
                // The tooltip text and the unclickable wrapper class both follow _compareReady,
                // which RefreshDocuments recomputes for every loaded page.
                builder.AddAttribute(33, "title", _compareReady ? "Zoek vergelijkbare documenten" : "Documenten kunnen niet vergeleken worden");
                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", _compareReady ? "" : "unclickable-wrapper");
                builder.OpenComponent<EvviviaButton>(36);
                builder.AddComponentParameter(37, "OnButtonClick", EventCallback.Factory.Create(this, HandleCompareDocuments));
                builder.AddComponentParameter(38, "Colour", Colour.Primary);
                builder.AddComponentParameter(39, "Type", ButtonType.Outline);
                builder.AddComponentParameter(40, "Icon", "bi-asterisk text-warning me-2");
                builder.AddComponentParameter(41, "ButtonText", "Vergelijk");
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenComponent<EvviviaButton>(42);
            // This refresh goes through DebouncedRefreshDocuments, so repeated clicks within five
            // seconds do nothing.
            builder.AddComponentParameter(43, "OnButtonClick", EventCallback.Factory.Create(this, () => DebouncedRefreshDocuments()));
            builder.AddComponentParameter(44, "Colour", Colour.Primary);
            builder.AddComponentParameter(45, "Type", ButtonType.Outline);
            builder.AddComponentParameter(46, "ToolTip", "Herlaad de lijst met documenten.");
            builder.AddComponentParameter(47, "Icon", "bi-arrow-clockwise me-2");
            builder.AddComponentParameter(48, "ButtonText", "Ververs");
            builder.CloseComponent();

            // Adding documents is offered only to tenant administrators and coordinators. Handlers
            // and read-only users see the list without this button.
            builder.OpenComponent<AuthorizeView>(49);
            builder.AddComponentParameter(50, "Roles", "IsTenantAdministrator, IsTenantCoordinator");
            builder.AddAttribute(51, "ChildContent", (RenderFragment<AuthenticationState>)(context => addBuilder =>
            {
                addBuilder.OpenComponent<EvviviaButton>(0);
                addBuilder.AddComponentParameter(1, "OnButtonClick", EventCallback.Factory.Create(this, GoToAddDocuments));
                addBuilder.AddComponentParameter(2, "Icon", "bi-plus-circle me-2");
                addBuilder.AddComponentParameter(3, "ButtonText", "Toevoegen");
                addBuilder.AddComponentParameter(4, "ToolTip", "Voeg documenten toe");
                addBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // - Filter toolbar
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "row mb-3 dossier-filter-toolbar sticky top mx-0");
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "col");
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "btn-group filter-buttons w-100 ");
            builder.AddAttribute(58, "role", "group");
            builder.AddAttribute(59, "aria-label", "Filter toolbar");

            // Each filter is rendered inside its own region because RenderFilter and
            // RenderFilterOption reuse sequence numbers from 0. A region gives each call its own
            // numbering space, so the three filters do not clash.
            builder.OpenRegion(60);
            RenderFilter(builder, "Filter op statussen", DropDownStates, ClearStateFilters, "Statussen", _stateIcon,
                stateDescription => optionBuilder =>
                {
                    // Maps the shown description back to its enum value to get its badge colour.
                    // An unmatched description falls back to the enum's default value.
                    var state = Enum.GetValues<DocumentState>().FirstOrDefault(s => s.GetDescription() == stateDescription);
                    var colour = state.GetColorAttribute();
                    RenderFilterOption(optionBuilder, stateDescription, _selectedStates, ToggleState, labelBuilder =>
                    {
                        labelBuilder.OpenComponent<BadgeComponent>(0);
                        labelBuilder.AddComponentParameter(1, "Colour", colour);
                        labelBuilder.AddComponentParameter(2, "Type", "small");
                        labelBuilder.AddComponentParameter(3, "Input", stateDescription);
                        labelBuilder.CloseComponent();
                    });
                });
            builder.CloseRegion();

            builder.OpenRegion(61);
            RenderFilter(builder, "Filter op subsets", DropDownSubsets, ClearSubsetFilters, "Subsets", _subsetIcon,
                subset => optionBuilder =>
                    RenderFilterOption(optionBuilder, subset, _selectedSubsets, ToggleSubset, labelBuilder => labelBuilder.AddContent(0, subset)));
            builder.CloseRegion();

            builder.OpenRegion(62);
            RenderFilter(builder, "Filter op tags", AvailableTags, ClearTagFilters, "Tags", _tagIcon,
                tag => optionBuilder =>
                    RenderFilterOption(optionBuilder, tag, _selectedTags, ToggleTag, labelBuilder => labelBuilder.AddContent(0, tag)));
            builder.CloseRegion();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // - Document table
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "row mb-3 mt-3 flex-grow-1 mx-0 scrollable-table");
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "col ");
            // The table receives paging, sort and search state as parameters, and reports user
            // actions back through the callbacks defined on this page.
            builder.OpenComponent<DocumentTable<AllDocumentsTableActionBar>>(67);
            builder.AddComponentParameter(68, "IsLoading", _documentsLoading);
            builder.AddComponentParameter(69, "DossierId", DossierId);
            builder.AddComponentParameter(70, "ChangeSortOrderCallback", EventCallback.Factory.Create(this, ChangeSortOrder));
            builder.AddComponentParameter(71, "RefreshDocumentsCallBack", EventCallback.Factory.Create(this, () => RefreshDocuments()));
            builder.AddComponentParameter(72, "ShowHierarchy", ShowHierarchy);
            builder.AddComponentParameter(73, "PageNumber", PageNumber);
            builder.AddComponentParameter(74, "TotalDocuments", TotalDocuments);
            builder.AddComponentParameter(75, "SearchParameters", SearchParameters);
            builder.AddComponentParameter(76, "ChangePageCallBack", EventCallback.Factory.Create<string>(this, ChangePage));
            builder.AddComponentParameter(77, "ChangePageSizeCallBack", EventCallback.Factory.Create<int>(this, ChangePageSize));
            builder.AddComponentParameter(78, "PageSize", PageSize);
            // Captures the table instance that RefreshDocuments later fills through LoadDocuments.
            builder.AddComponentReferenceCapture(79, value => _documentTable = (DocumentTable<AllDocumentsTableActionBar>)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // - Ask/reply dialog
            builder.OpenComponent<AskReplyDialog>(80);
            builder.AddComponentParameter(81, "DossierId", DossierId);
            builder.AddComponentParameter(82, "IsVisible", _dialogService?.ShowAskReplyDialog);
            builder.AddComponentParameter(83, "OnCloseCallback", EventCallback.Factory.Create(this, OnAskReplyDialogClose));
            // Captures the dialog instance, which OpenAskReplyDialog hands to the dialog service
            // before opening it.
            builder.AddComponentReferenceCapture(84, value => _askReplyDialog = (AskReplyDialog)value);
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void RenderFilter(RenderTreeBuilder builder, string toolTip, List<string> items, Action clear, string title, string icon,
            RenderFragment<string> itemTemplate)
        {
            // Wraps the filter in a Bootstrap tooltip element. The items, the clear action, the
            // icon and the per-item template are passed through to EvviviaFilter.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "data-bs-toggle", "tooltip");
            builder.AddAttribute(2, "data-bs-placement", "top");
            builder.AddAttribute(3, "data-bs-title", toolTip);
            builder.OpenComponent<EvviviaFilter<string>>(4);
            builder.AddComponentParameter(5, "Items", items);
            builder.AddComponentParameter(6, "OnClear", EventCallback.Factory.Create(this, clear));
            builder.AddComponentParameter(7, "Title", title);
            builder.AddComponentParameter(8, "Icon", icon);
            builder.AddComponentParameter(9, "ItemTemplate", itemTemplate);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void RenderFilterOption(RenderTreeBuilder builder, string item, List<string> selectedItems, Action<string> toggle,
            RenderFragment label)
        {
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "class", "dropdown-item d-flex pl-1");
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "class", "form-check-input me-2");
            builder.AddAttribute(4, "type", "checkbox");
            // The change event only calls toggle with the item. The checked state shown comes from
            // the selection list on the next render, not from the event value.
            builder.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => toggle(item)));
            builder.AddAttribute(6, "checked", IsChecked(item, selectedItems));
            // Stops a click on the checkbox from reaching the surrounding dropdown item.
            builder.AddEventStopPropagationAttribute(7, "onclick", true);
            builder.CloseElement();
            builder.AddContent(8, label);
            builder.CloseElement();
        }
    }
}
