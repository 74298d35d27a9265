/*
 * Shows one subset of a dossier as a routed, authorized Blazor page whose markup is built by hand.
 * The subset header loads during initialization. Documents load only after the first render,
 * because RefreshDocuments needs the table reference that this render captures. Each refresh sends
 * the search term, sort, filters, page size and page number to the document service, pushes the
 * returned page into the table and rebuilds the dropdown options. Typing is debounced. Filter
 * checkboxes toggle selection lists that a dictionary routes to handlers, which update the shared
 * Filters object and the funnel icons before a refresh from page 0.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Brateria.DossierManager.Portal.ComponentLibrary;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaButton;
using Brateria.DossierManager.Portal.Core.Constants;
using Brateria.DossierManager.Portal.Core.Documents.Services;
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;
using Brateria.DossierManager.Portal.Core.Subsets.Services;
using Brateria.DossierManager.Portal.Core.Subsets.ViewModels;
using Brateria.DossierManager.Portal.Documents.Components;
using Brateria.DossierManager.Portal.Core.Extensions;
using Styles = Brateria.DossierManager.Portal.ComponentLibrary.Styles;

namespace Brateria.DossierManager.Portal.Subsets.Pages
{
    /// <summary>
    /// The int and guid constraints mean a URL matches only when both segments parse. An empty guid
    /// still matches, and both OnInitializedAsync and RefreshDocuments treat it as having no subset
    /// and skip their service calls.
    /// </summary>
    [Route("/dossier/{DossierId:int}/subset/{SubsetId:guid}")]
    [Authorize]
    public class Subset : ComponentBase, IDisposable
    {
        [Parameter] public Guid SubsetId { get; set; }

        [Parameter] public int DossierId { get; set; }

        [Inject] private ISubsetService _subsetService { get; init; } = default!;
        [Inject] private IDocumentService DocumentService { get; init; } = default!;

        [Inject] private NavigationManager NavigationManager { get; set; } = default!;

        /// <summary>
        /// Stays null until GetSubsetById returns. While it is null, the title, search and action
        /// row is not rendered, but the filter toolbar and the table still are.
        /// </summary>
        private SubsetViewModel? _subset;

        /// <summary>
        /// Zero-based page index sent to the service. ChangePage keeps it between 0 and TotalPages,
        /// and RefreshDocuments resets it to 0 when called with true.
        /// </summary>
        public int PageNumber { get; set; } = 0;

        public int TotalDocuments { get; set; } = 0;

        /// <summary>
        /// Taken from the page model's PageAmount after each fetch. It is the upper bound in
        /// ChangePage and the limit RefreshDocuments clamps PageNumber to.
        /// </summary>
        public int TotalPages { get; set; } = 0;

        /// <summary>
        /// Assigned only inside RefreshDocuments, so the table receives null for it until the first
        /// pass with a non-empty SubsetId.
        /// </summary>
        public SearchParameters SearchParameters { get; set; } = default!;
        /// <summary>
        /// Although these are declared as parameters, ChangeSortOrder overwrites both sort fields
        /// with the values the table reports.
        /// </summary>
        [Parameter] public string? OrderByFieldName { get; set; }
        [Parameter] public bool OrderAscending { get; set; } = true;

        /// <summary>
        /// Delays the refresh triggered by typing until keystrokes pause. It is released in
        /// Dispose.
        /// </summary>
        private readonly Debouncer _debouncer = new(300);
        /// <summary>
        /// Passed to the table. RefreshDocuments sets it to true only when the search term is
        /// blank.
        /// </summary>
        public bool ShowHierarchy { get; set; } = true;

        public string SearchTerm { get; set; } = "";

        /// <summary>
        /// Starts true so the table shows its loading state until the first refresh, which runs
        /// after the first render, completes.
        /// </summary>
        private bool _documentsLoading = true;

        public int PageSize { get; set; } = 20; // Default page size
        /// <summary>
        /// One instance shared by the three filter handlers, which write its selections, and by
        /// RefreshDocuments, which reads them for the service call and places the instance in
        /// SearchParameters.
        /// </summary>
        private DocumentFilterViewModel Filters { get; set; } = new DocumentFilterViewModel();

        /// <summary>
        /// Every subset of the dossier, including the current one. The subset filter handler needs
        /// it to turn selected names back into ids.
        /// </summary>
        private List<SubsetListItemViewModel> AvailableSubsets { get; set; } = new List<SubsetListItemViewModel>();
        private List<string> DropDownStates { get; set; } = new List<string>();
        /// <summary>
        /// Names shown in the subset dropdown: AvailableSubsets minus the current subset, rebuilt
        /// in place on each refresh.
        /// </summary>
        private List<string> DropDownSubsets { get; set; } = new List<string>();
        private List<string> AvailableTags { get; set; } = new List<string>();
        /// <summary>
        /// Hold the display strings the user has checked: state descriptions, subset names and tag
        /// names. The checkboxes read them for their checked state, and the toggle methods send
        /// them to HandleFilterChangedAsync.
        /// </summary>
        private readonly List<string> _selectedStates = [];
        private readonly List<string> _selectedSubsets = [];
        private readonly List<string> _selectedTags = [];

        // CSS class strings for the filter button icons
        private string _stateIcon { get; set; } = "bi-funnel me-2";
        private string _tagIcon { get; set; } = "bi-funnel me-2";
        private string _subsetIcon { get; set; } = "bi-funnel me-2";

        /// <summary>
        /// Set by the reference capture in BuildRenderTree and null until the first render
        /// finishes, which is why the initial load waits for OnAfterRenderAsync.
        /// </summary>
        private DocumentTable<SubsetDocumentsTableActionBar>? _documentTable;

        /// <summary>
        /// Keys are the filter type strings that the toggle and clear methods pass. Each handler
        /// only updates Filters and an icon; HandleFilterChangedAsync does the refresh afterwards.
        /// </summary>
        private readonly Dictionary<string, Action<List<object>>> _filterActions;

        public Subset()
        {
            // Built in the constructor because the lambdas call instance methods. The handlers are
            // synchronous despite their names, so the dictionary stores plain actions.
            _filterActions = new Dictionary<string, Action<List<object>>>
            {
                { "State", items => HandleStateFilterChangedAsync(items)},
                { "Subset", items => HandleSubsetFilterChangedAsync(items) },
                { "Tag", items => HandleTagFilterChangedAsync(items)}
            };
        }

        /// <summary>
        /// Enter, from the main keyboard or the numeric keypad, searches at once. Any other key
        /// restarts the debounce, so a refresh runs only once typing pauses.
        /// </summary>
        private async Task HandleKeyDown(KeyboardEventArgs e)
        {
            
            if (e.Key == "Enter" || e.Key == "NumpadEnter")
            {
                await RefreshDocuments(true);
                return;
            }

            
            // Keydown fires before the input event updates SearchTerm through the binder, so only
            // this delayed refresh sees the character just typed. Enter adds no character, so the
            // immediate search already has the full term. Both paths reset to page 0.
            _debouncer.Debounce(async () =>
            {

                await RefreshDocuments(true);
            });
        }

        /// <summary>
        /// Only the subset header is loaded here. Documents cannot be loaded yet because the table
        /// reference does not exist before the first render.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (SubsetId != Guid.Empty)
            {
                _subset = await _subsetService.GetSubsetById(SubsetId);
            }
                
        }
        /// <summary>
        /// Direction is "next", "previous" or a page number as a string. "next" stops when
        /// PageNumber already equals TotalPages, and "previous" stops at 0. Neither word parses as
        /// an int, so the last branch fires only for numbers. Example: with PageNumber 2 and
        /// TotalPages 2, "next" returns without a fetch, while "4" sets PageNumber to 4 and
        /// RefreshDocuments then clamps it if the server reports fewer pages.
        /// </summary>
        private async Task ChangePage(string direction)
        {
            if (direction == "next")
            {
                if (PageNumber == TotalPages)
                {
                    return;
                }
                PageNumber++;
                await RefreshDocuments();
            }

            if (direction == "previous")
            {
                if (PageNumber == 0)
                {
                    return;
                }
                PageNumber--;
                await RefreshDocuments();
            }

            // Explicit page numbers are not range-checked here. RefreshDocuments lowers PageNumber
            // to TotalPages when it is larger.
            if (int.TryParse(direction, out var value))
            {
                PageNumber = value;
                await RefreshDocuments();
            }

        }

        /// <summary>
        /// Handle changing page size from child component
        /// </summary>
        private async Task ChangePageSize(int newSize)
        {
            // Returning to page 0 keeps the index valid under the new size. RefreshDocuments is
            // then called without true because the page is already 0.
            PageSize = newSize;
            PageNumber = 0; // Reset to first page
            await RefreshDocuments();
        }
        /// <summary>
        /// Looks up the handler for filterType, passes it the selections as objects, then reloads
        /// from the first page. An unknown filterType does nothing, not even a refresh.
        /// </summary>
        private async Task HandleFilterChangedAsync<T>(string filterType, List<T> selectedItems)
        {
            
            if (_filterActions.TryGetValue(filterType, out var action))
            {
                // Cast selectedItems to List<object> and invoke the action
                action.Invoke(selectedItems.Cast<object>().ToList());
                await RefreshDocuments(true);
            }
        }


        /// <summary>
        /// The first load happens here rather than in OnInitializedAsync because, once firstRender
        /// is true, the reference capture has set _documentTable. Without it, RefreshDocuments
        /// would throw.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await RefreshDocuments(true);
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// The table owns the sort controls and raises this callback. Its current sort field and
        /// direction are copied into the page and the results reload from page 0. Returns without a
        /// fetch if the table reference is not yet set.
        /// </summary>
        private async Task ChangeSortOrder()
        {
            
            if (_documentTable == null)
                return;
            
            OrderAscending = _documentTable.OrderAscending;
            OrderByFieldName = _documentTable.OrderByFieldName;

            await RefreshDocuments(true);
        }

        /// <summary>
        /// Central load used by search, paging, sorting, filtering and the refresh buttons. Passing
        /// true resets to page 0 before fetching. It requires _documentTable, and when SubsetId is
        /// empty it does nothing except clear the loading flag.
        /// </summary>
        private async Task RefreshDocuments(bool refreshPage = false)
        {
            try
            {
                // The HttpRequestException handler does not catch this exception, so it reaches
                // the caller after the finally block clears the loading flag.
                if (_documentTable == null)
                    throw new InvalidOperationException("Ref to _documentTable is required!");

                _documentsLoading = true;

                if (refreshPage)
                {
                    PageNumber = 0;
                }
                   
                // SearchParameters is rebuilt on each pass so the table receives the term and
                // filters used for this fetch.
                if (SubsetId != Guid.Empty)
                {
                    SearchParameters = new()
                    {
                        DossierId = DossierId,
                        SubsetId = SubsetId,
                        SearchTerm = SearchTerm,
                        Filter = Filters
                    };

                    ShowHierarchy = string.IsNullOrWhiteSpace(SearchTerm) ? true : false;
                    // Arguments come from the page's fields. PageSize and PageNumber select which
                    // slice is returned, and the page model supplies the totals read below.
                    var (filteredDocuments, pageModel) = await DocumentService.GetDocumentsByDossierId(DossierId,
                        SubsetId,
                        OrderByFieldName,
                        OrderAscending,
                        SearchTerm,
                        Filters.SelectedDocumentStates,
                        Filters.SelectedSubsets,
                        Filters.SelectedTags,
                        null, 
                        PageSize,
                        PageNumber);

                    TotalDocuments = pageModel.Total;
                    TotalPages = pageModel.PageAmount;

                    // If the server reports fewer pages than the current index, the index is
                    // lowered and the method calls itself without resetting to 0. Example: on page
                    // 5, a new filter leaves PageAmount 3, so PageNumber becomes 3 and the refetch
                    // asks for page 3. The outer call then returns, and both finally blocks run. A
                    // negative TotalPages skips this clamp.
                    if (TotalPages >= 0 && TotalPages < PageNumber)
                    {
                        PageNumber = TotalPages;
                        await RefreshDocuments();
                        return;
                    }
                    
                    // Filter options are reloaded after every fetch that passes the clamp, so new
                    // subsets or tags appear without reloading the page.
                    await LoadSubsetsTagsAndStates();
                    
                    // An empty or null result still clears the table, so rows from a previous
                    // search or page do not remain.
                    if (filteredDocuments == null || filteredDocuments.Count == 0)
                    {
                        _documentTable.LoadDocuments([]);
                        return;
                    }
                    _documentTable.LoadDocuments(filteredDocuments.ToList());
                }
            }
            catch (HttpRequestException)
            {
                // A failed HTTP call leaves the table showing what it had before, and the finally
                // block still ends the loading state.
                return;
            }
            finally
            {
                _documentsLoading = false;
                // The toggle and clear handlers are async void, so the automatic re-render after
                // their event callback happens before this fetch finishes. This explicit
                // StateHasChanged shows the results and clears the loading state. It goes through
                // InvokeAsync so it runs on the component's dispatcher even when reached from the
                // debounced callback.
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// States come from the enum, and subsets and tags come from two service calls. It runs
        /// inside RefreshDocuments' try block, so an HttpRequestException here is handled the same
        /// way as one from the document fetch.
        /// </summary>
        private async Task LoadSubsetsTagsAndStates()
        {
            // Load available filter options           
            DropDownStates = GetDocumentStateDescriptions();
            var subsets = await _subsetService.GetSubsetsByDossierId(DossierId);
            AvailableSubsets = subsets.ToList();
            // Filter out the current subset from the available subsets for the dropdown
            DropDownSubsets.Clear();
            foreach (var subset in AvailableSubsets)
            {
                // Comparison is by id, so another subset that shares the current subset's name
                // still appears in the list.
                if (subset.Id == SubsetId)
                {
                    continue;
                }
                
                DropDownSubsets.Add(subset.SubsetName);
                
            }

            // AvailableTags gets a new list each time, while DropDownSubsets is cleared and
            // refilled as the same instance.
            var tags = await DocumentService.GetUsedTagsByDossierId(DossierId);
            AvailableTags = new List<string>(tags);
        }

        /// <summary>
        /// Standard dispose pattern. Blazor calls Dispose when the component leaves the render
        /// tree, and only the debouncer is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _debouncer?.Dispose();
            }
        }

        /// <summary>
        /// Uses the list's default string equality, which is case-sensitive. It drives each
        /// checkbox's checked attribute so re-renders match the selection lists.
        /// </summary>
        private static bool IsChecked(string item, List<string> selectedItems)
        {
            return selectedItems.Contains(item);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Builds the upload route for this dossier and appends the current subset as the subsetId
        /// query parameter.
        /// </summary>
        public void GoToAddDocuments()
        {
            var navigationUrl = $"{PageRouteConstants.DossierDocumentsUploadRouteWithId.Invoke(DossierId)}?subsetId={SubsetId}";
            NavigationManager.NavigateTo(navigationUrl);
        }

        /// <summary>
        /// The selection flips based on Remove's return value. Example: with selections [A],
        /// toggling A removes it and leaves []; toggling B then adds it, giving [B]. The resulting
        /// list goes to the State handler, and the refresh starts from page 0.
        /// </summary>
        private async void ToggleState(string state)
        {
            // If the state is already in the list, remove it; otherwise, add it
            if (!_selectedStates.Remove(state))
            {
                _selectedStates.Add(state);
            }
            await HandleFilterChangedAsync("State", _selectedStates.Cast<object>().ToList());
        }
        /// <summary>
        /// Empties the selections and sends the empty list, which resets the icon and the state
        /// filter and then reloads.
        /// </summary>
        private async void ClearStateFilters()
        {
            _selectedStates.Clear();
            await HandleFilterChangedAsync("State", _selectedStates.Cast<object>().ToList());
        }

        /// <summary>
        /// Same toggle as ToggleState, but for tag names, dispatched under the "Tag" key.
        /// </summary>
        private async void ToggleTag(string tag)
        {
            // If the tag is already in the list, remove it; otherwise, add it
            if (!_selectedTags.Remove(tag))
            {
                _selectedTags.Add(tag);
            }
            await HandleFilterChangedAsync("Tag", _selectedTags.Cast<object>().ToList());
        }
        private async void ClearTagFilters()
        {
            _selectedTags.Clear();
            await HandleFilterChangedAsync("Tag", _selectedTags.Cast<object>().ToList());
        }

        /// <summary>
        /// Turns the checked descriptions back into enum values by matching each state's
        /// GetDescription; descriptions that match no state are dropped. The icon reflects the
        /// count. With one state selected, the class becomes "bi-funnel-fill me-2 status-filter "
        /// plus that state's colour attribute. With two or more it is the filled funnel without a
        /// colour, and with none it is the outline funnel.
        /// </summary>
        private void HandleStateFilterChangedAsync(List<object> selectedDescriptions)
        {
            var selectedNames = selectedDescriptions.Cast<string>().ToList();

            var selectedStates = Enum.GetValues<DocumentState>()
                .Where(state => selectedNames.Contains(state.GetDescription()))
                .ToList();
                        
            if (selectedStates.Count == 1)
            {
                var state = selectedStates.SingleOrDefault();
                var getColor = state.GetColorAttribute();
                
                _stateIcon = "bi-funnel-fill me-2 status-filter " + getColor;
                
            }
            else if (selectedStates.Count > 1)
            {
                _stateIcon = "bi-funnel-fill me-2";
            }
            else
            {
                _stateIcon = "bi-funnel me-2";
            }

            
            // Replaces the whole selection. An empty list is passed on to the service unchanged.
            Filters.SelectedDocumentStates = selectedStates;

        }
        /// <summary>
        /// Tag names pass through unchanged. Only the icon depends on whether any tag is selected.
        /// </summary>
        private void HandleTagFilterChangedAsync(List<object> selectedTagNames)
        {
            var selectedTagNamesList = selectedTagNames.Cast<string>().ToList();
            if (selectedTagNamesList.Count > 0) 
            {
                _tagIcon = "bi-funnel-fill me-2";
            }
            else
            {
                _tagIcon = "bi-funnel me-2";
            }

            Filters.SelectedTags = selectedTagNamesList;

        }
        /// <summary>
        /// Maps subset names to ids through AvailableSubsets, so every subset whose name matches
        /// contributes its id, and names no longer present are dropped. The icon is filled when at
        /// least one id results, which can differ from the number of checked names.
        /// </summary>
        private void HandleSubsetFilterChangedAsync(List<object> selectedSubsetNames)
        {
            var selectedNames = selectedSubsetNames.Cast<string>().ToList();

            var selectedSubsets = AvailableSubsets
                .Where(subset => selectedNames.Contains(subset.SubsetName))
                .Select(subset => subset.Id)
                .ToList();

            if (selectedSubsets.Count > 0)
            {
                _subsetIcon = "bi-funnel-fill me-2";
            }
            else
            {
                _subsetIcon = "bi-funnel me-2";
            }

            Filters.SelectedSubsets = selectedSubsets;

        }
        /// <summary>
        /// One description per DocumentState value, in the order Enum.GetValues returns them. The
        /// state handler and the state item template match these same descriptions back to states.
        /// </summary>
        private static List<string> GetDocumentStateDescriptions()
        {
            var states = Enum.GetValues<DocumentState>();

            return states.Select(state => state.GetDescription())
                         .ToList();
        }
        /// <summary>
        /// Toggles a subset name the same way ToggleState does and dispatches it under the "Subset"
        /// key.
        /// </summary>
        private async void ToggleSubset(string subset)
        {
            // If the subset is already in the list, remove it; otherwise, add it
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

        /// <summary>
        /// Each sequence number is a fixed literal tied to its position in this code, and Blazor
        /// uses these numbers to diff renders. New nodes need numbers not already in use.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "Subset")));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "page-container");

            // Only the header row depends on the loaded subset. The toolbar and table below render
            // on every pass, which lets the first render capture the table reference.
            if (_subset != null)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "container-fluid");
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "row mt-3 mb-4");

                // Title
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "col d-flex justify-content-start");
                builder.OpenElement(11, "h4");
                builder.AddAttribute(12, "class", "text-primary");
                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "class", "word-cut");
                builder.AddAttribute(15, "data-tooltip-text", _subset.SubsetName);
                builder.AddAttribute(16, "title", _subset.SubsetName);
                builder.AddContent(17, _subset.SubsetName);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Search
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "col d-flex justify-content-center");
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "col d-flex justify-content-center");
                builder.OpenElement(22, "input");
                builder.AddAttribute(23, "type", "text");
                builder.AddAttribute(24, "class", "form-control rounded-5 me-2");
                builder.AddAttribute(25, "id", "search");
                builder.AddAttribute(26, "placeholder", "Zoek...");
                builder.AddAttribute(27, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
                // The value and oninput pair, together with SetUpdatesAttributeName, reproduces a
                // two-way bind. Every input event writes SearchTerm, and the renderer treats the
                // value attribute as updated by that event.
                builder.AddAttribute(28, "value", BindConverter.FormatValue(SearchTerm));
                builder.AddAttribute(29, "oninput", EventCallback.Factory.CreateBinder(this, value => SearchTerm = value, SearchTerm));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();

                builder.OpenComponent<EvviviaButton>(30);
                builder.AddComponentParameter(31, "Radius", Styles.Radius.Rounded);
                builder.AddComponentParameter(32, "Type", Styles.Type.Outline);
                builder.AddComponentParameter(33, "Colour", Styles.Colour.Secondary);
                // The search button calls RefreshDocuments without true, so unlike Enter or typing
                // it keeps the current page number.
                builder.AddComponentParameter(34, "OnButtonClick", EventCallback.Factory.Create(this, () => RefreshDocuments()));
                builder.AddComponentParameter(35, "Icon", "bi-search me-0");
                builder.AddComponentParameter(36, "ToolTip", "Doorzoek documenten.");
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();

                // Actions
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "col d-flex justify-content-end");
                builder.OpenComponent<EvviviaButton>(39);
                builder.AddComponentParameter(40, "Type", Styles.Type.Outline);
                builder.AddComponentParameter(41, "Colour", Styles.Colour.Secondary);
                builder.AddComponentParameter(42, "ButtonText", "Ververs");
                // The refresh button also keeps the current page, sort and filters.
                builder.AddComponentParameter(43, "OnButtonClick", EventCallback.Factory.Create(this, () => RefreshDocuments()));
                builder.AddComponentParameter(44, "Icon", "bi-arrow-clockwise me-2");
                builder.AddComponentParameter(45, "ToolTip", "Ververs");
                builder.CloseComponent();

                builder.OpenComponent<AuthorizeView>(46);
                // AuthorizeView splits the comma-separated Roles and shows its content to a user
                // in any one of them, so the add button is hidden from everyone else.
                builder.AddComponentParameter(47, "Roles", "IsTenantAdministrator, IsTenantCoordinator");
                builder.AddAttribute(48, "ChildContent", (RenderFragment<AuthenticationState>)(context => addBuilder =>
                {
                    addBuilder.OpenComponent<EvviviaButton>(49);
                    addBuilder.AddComponentParameter(50, "OnButtonClick", EventCallback.Factory.Create(this, GoToAddDocuments));
                    addBuilder.AddComponentParameter(51, "Icon", "bi-plus-circle me-2");
                    addBuilder.AddComponentParameter(52, "ButtonText", "Toevoegen");
                    addBuilder.AddComponentParameter(53, "ToolTip", "Voeg documenten toe");
                    addBuilder.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            // Filter toolbar
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "row mb-3 dossier-filter-toolbar sticky top mx-0");
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "col");
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "btn-group filter-buttons w-100 ");
            builder.AddAttribute(60, "role", "group");
            builder.AddAttribute(61, "aria-label", "Filter toolbar");

            // State filter
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "data-bs-toggle", "tooltip");
            builder.AddAttribute(64, "data-bs-placement", "top");
            builder.AddAttribute(65, "data-bs-title", "Filter op statussen");
            // The filter component receives the items, a clear callback, a title, the icon and an
            // item template. Each item renders as a checkbox whose change toggles that item in the
            // matching selection list.
            builder.OpenComponent<EvviviaFilter<string>>(66);
            builder.AddComponentParameter(67, "Items", DropDownStates);
            builder.AddComponentParameter(68, "OnClear", EventCallback.Factory.Create(this, ClearStateFilters));
            builder.AddComponentParameter(69, "Title", "Statussen");
            builder.AddComponentParameter(70, "Icon", _stateIcon);
            builder.AddComponentParameter(71, "ItemTemplate", (RenderFragment<string>)(context => stateBuilder =>
            {
                var stateDescription = context;
                // Finds the state whose description matches this item to get its badge colour. If
                // nothing matches, FirstOrDefault yields the enum's default value.
                var state = Enum.GetValues<DocumentState>().FirstOrDefault(s => s.GetDescription() == stateDescription);
                var colour = state.GetColorAttribute();

                stateBuilder.OpenElement(72, "label");
                stateBuilder.AddAttribute(73, "class", "dropdown-item d-flex pl-1");
                stateBuilder.OpenElement(74, "input");
                stateBuilder.AddAttribute(75, "class", "form-check-input me-2");
                stateBuilder.AddAttribute(76, "type", "checkbox");
                stateBuilder.AddAttribute(77, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ToggleState(stateDescription)));
                stateBuilder.AddAttribute(78, "checked", IsChecked(stateDescription, _selectedStates));
                // Stops the checkbox click from bubbling to the enclosing filter element, so the
                // checkbox handles the click alone.
                stateBuilder.AddEventStopPropagationAttribute(79, "onclick", true);
                stateBuilder.CloseElement();
                stateBuilder.OpenComponent<BadgeComponent>(80);
                stateBuilder.AddComponentParameter(81, "Colour", colour);
                stateBuilder.AddComponentParameter(82, "Type", "small");
                stateBuilder.AddComponentParameter(83, "Input", stateDescription);
                stateBuilder.CloseComponent();
                stateBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Subset filter
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "data-bs-toggle", "tooltip");
            builder.AddAttribute(86, "data-bs-placement", "top");
            builder.AddAttribute(87, "data-bs-title", "Filter op subsets");
            builder.OpenComponent<EvviviaFilter<string>>(88);
            // The subset items are names, not ids. The subset handler maps them back through
            // AvailableSubsets.
            builder.AddComponentParameter(89, "Items", DropDownSubsets);
            builder.AddComponentParameter(90, "OnClear", EventCallback.Factory.Create(this, ClearSubsetFilters));
            builder.AddComponentParameter(91, "Title", "Subsets");
            builder.AddComponentParameter(92, "Icon", _subsetIcon);
            builder.AddComponentParameter(93, "ItemTemplate", (RenderFragment<string>)(context => subsetBuilder =>
            {
                var subset = context;

                subsetBuilder.OpenElement(94, "label");
                subsetBuilder.AddAttribute(95, "class", "dropdown-item d-flex pl-1");
                subsetBuilder.OpenElement(96, "input");
                subsetBuilder.AddAttribute(97, "class", "form-check-input me-2");
                subsetBuilder.AddAttribute(98, "type", "checkbox");
                subsetBuilder.AddAttribute(99, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ToggleSubset(subset)));
                subsetBuilder.AddAttribute(100, "checked", IsChecked(subset, _selectedSubsets));
                subsetBuilder.AddEventStopPropagationAttribute(101, "onclick", true);
                subsetBuilder.CloseElement();
                subsetBuilder.AddContent(102, subset);
                subsetBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Tag filter
            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "data-bs-toggle", "tooltip");
            builder.AddAttribute(105, "data-bs-placement", "top");
            builder.AddAttribute(106, "data-bs-title", "Filter op tags");
            builder.OpenComponent<EvviviaFilter<string>>(107);
            // Tags come straight from the service's list of tags used in this dossier.
            builder.AddComponentParameter(108, "Items", AvailableTags);
            builder.AddComponentParameter(109, "OnClear", EventCallback.Factory.Create(this, ClearTagFilters));
            builder.AddComponentParameter(110, "Title", "Tags");
            builder.AddComponentParameter(111, "Icon", _tagIcon);
            builder.AddComponentParameter(112, "ItemTemplate", (RenderFragment<string>)(context => tagBuilder =>
            {
                var tag = context;

                tagBuilder.OpenElement(113, "label");
                tagBuilder.AddAttribute(114, "class", "dropdown-item d-flex pl-1");
                tagBuilder.OpenElement(115, "input");
                tagBuilder.AddAttribute(116, "class", "form-check-input me-2");
                tagBuilder.AddAttribute(117, "type", "checkbox");
                tagBuilder.AddAttribute(118, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ToggleTag(tag)));
                tagBuilder.AddAttribute(119, "checked", IsChecked(tag, _selectedTags));
                tagBuilder.AddEventStopPropagationAttribute(120, "onclick", true);
                tagBuilder.CloseElement();
                tagBuilder.AddContent(121, tag);
                tagBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Document table
            builder.OpenElement(122, "div");
            builder.AddAttribute(123, "class", "row mb-3 mt-3 flex-grow-1 mx-0 scrollable-table");
            builder.OpenElement(124, "div");
            builder.AddAttribute(125, "class", "col ");
            // The table receives its state as parameters on each render but gets its rows only
            // through LoadDocuments on the captured reference. Its callbacks send sort, paging,
            // page size and refresh requests back to this page.
            builder.OpenComponent<DocumentTable<SubsetDocumentsTableActionBar>>(126);
            builder.AddComponentParameter(127, "IsLoading", _documentsLoading);
            builder.AddComponentParameter(128, "DossierId", DossierId);
            builder.AddComponentParameter(129, "SubsetId", (Guid?)SubsetId);
            builder.AddComponentParameter(130, "ChangeSortOrderCallback", EventCallback.Factory.Create(this, ChangeSortOrder));
            builder.AddComponentParameter(131, "RefreshDocumentsCallBack", EventCallback.Factory.Create(this, () => RefreshDocuments()));
            builder.AddComponentParameter(132, "ShowHierarchy", ShowHierarchy);
            builder.AddComponentParameter(133, "SearchParameters", SearchParameters);
            builder.AddComponentParameter(134, "PageNumber", PageNumber);
            builder.AddComponentParameter(135, "TotalDocuments", TotalDocuments);
            builder.AddComponentParameter(136, "ChangePageCallBack", EventCallback.Factory.Create<string>(this, async direction => await ChangePage(direction)));
            builder.AddComponentParameter(137, "ChangePageSizeCallBack", EventCallback.Factory.Create<int>(this, async newSize => await ChangePageSize(newSize)));
            builder.AddComponentParameter(138, "PageSize", PageSize);
            // Sets _documentTable once the table is rendered. RefreshDocuments throws if this has
            // not happened yet.
            builder.AddComponentReferenceCapture(139, value => _documentTable = (DocumentTable<SubsetDocumentsTableActionBar>)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
