/*
 * Blazor page at /monitor, open only to the IsGlobalAdmin role, that shows a paged list of
 * documents filtered by document state, process state, error state, virtual tenant and IdP tenant.
 * On init it awaits the filter options from the document service and then the first page of
 * documents. Each filter keeps its selection in a list: the synchronous toggles only re-render,
 * while the async toggles, clears, page changes and search input reload. LoadDocumentsAsync is the
 * one path to the service; it works out the page count, clamps the page number and copies the
 * current filters into the table component.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Brateria.DossierManager.Portal.Core.Documents.Services;
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;
using Brateria.DossierManager.Portal.Core.Extensions;
using Brateria.DossierManager.Portal.Core.Monitor.ViewModels;
using Brateria.DossierManager.Portal.GlobalAdmin.Components;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using Brateria.DossierManager.Portal.Documents.Components;

namespace Brateria.DossierManager.Portal.GlobalAdmin.Pages
{
    [Route("/monitor")]
    [Authorize(Roles = "IsGlobalAdmin")]
    public partial class Monitor : ComponentBase, IDisposable
    {
        /// <summary>
        /// Used by HandleKeyDown so that keys other than Enter and NumpadEnter go through the
        /// debouncer instead of each starting a load; disposed in Dispose.
        /// </summary>
        private readonly Debouncer _debouncer = new(300);
        private RenviRo? _toast;
        /// <summary>
        /// Null until assigned; while it is null, LoadDocumentsAsync skips handing the filter state
        /// to the table.
        /// </summary>
        private MonitorTable<MonitorDocumentsTableActionBar>? _monitorTableRef;

        [Inject]
        private IDocumentService DocumentService { get; set; } = default!;

        [Inject]
        protected IJSRuntime JSRuntime { get; set; } = default!;

        public bool IsLoading { get; set; }
        public List<MonitorDocumentViewModel> Documents { get; set; } = [];
        /// <summary>
        /// Zero-based: LoadDocumentsAsync clamps it to 0..TotalPages-1, and the clear methods and
        /// ChangePageSize reset it to 0.
        /// </summary>
        public int PageNumber { get; set; }
        /// <summary>
        /// After a load this is at least 1, even when no documents match.
        /// </summary>
        public int TotalPages { get; set; }
        public int TotalDocuments { get; set; }

        public List<DocumentState> States { get; set; } = [];
        /// <summary>
        /// An empty selection means no filter, because LoadDocumentsAsync sends null for any empty
        /// list.
        /// </summary>
        public List<DocumentState> SelectedStates { get; set; } = [];

        public List<DocumentState> ProcessStates { get; set; } = [];
        public List<DocumentState> SelectedProcessStates { get; set; } = [];

        public List<DocumentState> ErrorStates { get; set; } = [];
        public List<DocumentState> SelectedErrorStates { get; set; } = [];

        public List<VirtualTenantFilterViewModel> VirtualTenants { get; set; } = [];
        public List<Guid> SelectedVirtualTenants { get; set; } = [];

        public List<IdPTenantFilterViewModel> IdPTenants { get; set; } = [];
        public List<Guid> SelectedIdPTenants { get; set; } = [];

        public string SearchTerm { get; set; } = string.Empty;
        public int PageSize { get; set; } = 20;

        protected override async Task OnInitializedAsync()
        {
            // Filter options are awaited first, so the document load starts only after they have
            // arrived.
            await LoadFiltersAsync();
            await LoadDocumentsAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs only on the first render, so the StateHasChanged below causes one more render
            // but no loop, since later renders have firstRender false.
            if (firstRender)
            {
                await JSRuntime.InvokeVoidAsync("refreshTooltips");
                StateHasChanged();
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        private async Task LoadFiltersAsync()
        {
            // The finally block clears IsLoading and re-renders even if the service throws; the
            // exception still propagates to the caller.
            IsLoading = true;
            try
            {
                (States, ProcessStates, ErrorStates, VirtualTenants, IdPTenants) = await DocumentService.GetMonitorFiltersAsync();
            }
            finally
            {
                IsLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task RefreshDocuments()
        {
            await LoadDocumentsAsync();
        }

        private async Task HandleKeyDown(KeyboardEventArgs e)
        {
            // Enter loads at once; every other key, including typing into the search box,
            // schedules a load through the debouncer.
            if (e.Key == "Enter" || e.Key == "NumpadEnter")
            {
                await LoadDocumentsAsync();
            }
            else
            {
                _debouncer.Debounce(async () => await LoadDocumentsAsync());
            }
        }

        /// <summary>
        /// Loads documents from the monitor API and updates table component's filter state (values are never passed as parameters from parent).
        /// </summary>
        public async Task LoadDocumentsAsync()
        {
            IsLoading = true;
            try
            {
                // Empty selections go to the service as null, so only non-empty filters are sent.
                var (documentsResult, totalResult) = await DocumentService.GetMonitorDocumentsAsync(
                    PageSize,
                    PageNumber,
                    SearchTerm,
                    SelectedStates.Count > 0 ? SelectedStates : null,
                    SelectedProcessStates.Count > 0 ? SelectedProcessStates : null,
                    SelectedErrorStates.Count > 0 ? SelectedErrorStates : null,
                    SelectedVirtualTenants.Count > 0 ? SelectedVirtualTenants : null,
                    SelectedIdPTenants.Count > 0 ? SelectedIdPTenants : null);
                Documents = documentsResult;
                TotalDocuments = totalResult.Total;

                // A guard for PageSize, which is publicly settable and could be 0 or negative, so
                // the division below never divides by zero.
                var pageSize = PageSize > 0 ? PageSize : 1;
                // Ceiling division, for example 45 documents at 20 per page gives (45 + 19) / 20 =
                // 3 pages, and 0 documents gives 0, which the next line raises to 1.
                TotalPages = (TotalDocuments + pageSize - 1) / pageSize;
                TotalPages = Math.Max(TotalPages, 1);
                var requestedPage = PageNumber;
                // For example, asking for page 5 when there are 3 pages clamps to page 2, which
                // differs from the request and causes a reload.
                PageNumber = Math.Clamp(PageNumber, 0, TotalPages - 1);
                // The reload uses an in-range page, so normally it recurses only once; the inner
                // call updates the table, and both finally blocks clear IsLoading.
                if (PageNumber != requestedPage)
                {
                    // The requested page no longer exists, so load the clamped page instead.
                    await LoadDocumentsAsync();
                    return;
                }

                _monitorTableRef?.SetFilterState(
                    SearchTerm,
                    SelectedStates,
                    SelectedVirtualTenants,
                    SelectedIdPTenants,
                    SelectedProcessStates,
                    SelectedErrorStates);
            }
            finally
            {
                IsLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// The page is not checked here; LoadDocumentsAsync clamps it if it is out of range.
        /// </summary>
        public async Task ChangePage(int newPage)
        {
            PageNumber = newPage;
            await RefreshDocuments();
        }

        public async Task ChangePageSize(int newSize)
        {
            // A size of zero or less is ignored and nothing reloads.
            if (newSize > 0)
            {
                PageSize = newSize;
                PageNumber = 0;
                await RefreshDocuments();
            }
        }

        /// <summary>
        /// Remove returns false when the state is absent, and then it is added, so toggling never
        /// duplicates an entry. This only re-renders; the list reloads only after a later load
        /// call.
        /// </summary>
        public void ToggleState(DocumentState state)
        {
            if (!SelectedStates.Remove(state))
            {
                SelectedStates.Add(state);
            }

            StateHasChanged();
        }

        /// <summary>
        /// Clearing returns to the first page before reloading, because the previous page may not
        /// exist under the wider result set.
        /// </summary>
        public async Task ClearStateFilters()
        {
            SelectedStates.Clear();
            PageNumber = 0;
            await RefreshDocuments();
        }

        /// <summary>
        /// True when the state is in the current state selection.
        /// </summary>
        public bool IsChecked(DocumentState state)
        {
            return SelectedStates.Contains(state);
        }

        public void ToggleProcessState(DocumentState state)
        {
            if (!SelectedProcessStates.Remove(state))
            {
                SelectedProcessStates.Add(state);
            }

            StateHasChanged();
        }

        public async Task ClearProcessStateFilters()
        {
            SelectedProcessStates.Clear();
            PageNumber = 0;
            await RefreshDocuments();
        }

        public bool IsProcessStateChecked(DocumentState state)
        {
            return SelectedProcessStates.Contains(state);
        }
        /// <summary>
        /// Same remove-or-add toggle as ToggleState, for the error-state selection, with a
        /// re-render but no reload.
        /// </summary>
        public void ToggleErrorState(DocumentState state)
        {
            if (!SelectedErrorStates.Remove(state))
            {
                SelectedErrorStates.Add(state);
            }

            StateHasChanged();
        }

        public async Task ClearErrorStateFilters()
        {
            SelectedErrorStates.Clear();
            PageNumber = 0;
            await RefreshDocuments();
        }

        public bool IsErrorStateChecked(DocumentState state)
        {
            return SelectedErrorStates.Contains(state);
        }

        /// <summary>
        /// Toggles a virtual tenant id in the same way, with a re-render but no reload.
        /// </summary>
        public void ToggleVirtualTenant(Guid id)
        {
            if (!SelectedVirtualTenants.Remove(id))
            {
                SelectedVirtualTenants.Add(id);
            }

            StateHasChanged();
        }

        public async Task ClearVirtualTenantFilters()
        {
            SelectedVirtualTenants.Clear();
            PageNumber = 0;
            await RefreshDocuments();
        }

        public bool IsVirtualTenantChecked(Guid id)
        {
            return SelectedVirtualTenants.Contains(id);
        }

        /// <summary>
        /// Toggles an IdP tenant id in the same way, with a re-render but no reload.
        /// </summary>
        public void ToggleIdPTenant(Guid id)
        {
            if (!SelectedIdPTenants.Remove(id))
            {
                SelectedIdPTenants.Add(id);
            }

            StateHasChanged();
        }

        public async Task ClearIdPTenantFilters()
        {
            SelectedIdPTenants.Clear();
            PageNumber = 0;
            await RefreshDocuments();
        }

        public bool IsIdPTenantChecked(Guid id)
        {
            return SelectedIdPTenants.Contains(id);
        }

        /// <summary>
        /// Unlike ToggleState, this reloads at once and keeps PageNumber; if fewer pages remain,
        /// the clamp in LoadDocumentsAsync corrects it.
        /// </summary>
        public async Task ToggleStateAsync(DocumentState state)
        {
            if (!SelectedStates.Remove(state))
            {
                SelectedStates.Add(state);
            }

            await LoadDocumentsAsync();
        }
        public async Task ToggleProcessStateAsync(DocumentState state)
        {
            if (!SelectedProcessStates.Remove(state))
            {
                SelectedProcessStates.Add(state);
            }

            await LoadDocumentsAsync();
        }

        public async Task ToggleErrorStateAsync(DocumentState state)
        {
            if (!SelectedErrorStates.Remove(state))
            {
                SelectedErrorStates.Add(state);
            }

            await LoadDocumentsAsync();
        }

        public async Task ToggleVirtualTenantAsync(Guid id)
        {
            if (!SelectedVirtualTenants.Remove(id))
            {
                SelectedVirtualTenants.Add(id);
            }

            await LoadDocumentsAsync();
        }
        /// <summary>
        /// Same toggle-and-reload pattern, applied to the IdP tenant selection.
        /// </summary>
        public async Task ToggleIdPTenantAsync(Guid id)
        {
            if (!SelectedIdPTenants.Remove(id))
            {
                SelectedIdPTenants.Add(id);
            }

            await LoadDocumentsAsync();
        }

        /// <summary>
        /// Disposes the debouncer when the page is torn down; SuppressFinalize tells the runtime no
        /// finalizer needs to run for this object.
        /// </summary>
        public void Dispose()
        {
            _debouncer.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
