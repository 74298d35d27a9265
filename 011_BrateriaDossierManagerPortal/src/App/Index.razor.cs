/*
 * Drives the portal's start page. It shows a paged, searchable dossier list filtered by status and
 * deadline, and hosts a create-dossier dialog and a throughput dialog that exports the selected
 * dossiers. The main list keeps its filters in Filters and _selectedStateKeys, and each change
 * resets to page 0 and calls RefreshDossiers. Opening the throughput dialog copies those filters
 * into separate _throughput* fields, so the dialog can filter, page and search without touching
 * the main list. Dialog loads run through LoadThroughputDossiersPage, where a generation counter
 * drops responses that a newer load has replaced.
 */
using Brateria.DossierManager.Portal.ComponentLibrary.Components.Organisms.DossierThroughputSelectionContent;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Options;
using Brateria.DossierManager.Portal.Core.Dossiers.Services;
using Brateria.DossierManager.Portal.Core.Dossiers.Settings;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.DossierManager.Portal.Exports.Services;
using Brateria.DossierManager.Portal.Dossiers.Components;
using Brateria.DossierManager.Portal.ComponentLibrary.Dossiers;
using Brateria.DossierManager.Portal.Documents.Components;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using Brateria.DossierManager.Portal.Core.Settings.Services;
using System.Globalization;

namespace Brateria.DossierManager.Portal.App
{
	[Route("/")]
	[Authorize(Roles = "IsTenantAdministrator, IsTenantCoordinator, IsTenantHandler, IsReadOnly")]
	public partial class Index : ComponentBase, IDisposable
	{
		/// <summary>
		/// Delay for dialog search typing. The main list's debouncer uses 300 ms instead.
		/// </summary>
		private const int ThroughputSearchDebounceMilliseconds = 400;
		private const string ThroughputMetricsAvailabilityNoticeMessage = "Let op: gegevens van vóór 8 juli 2026 kunnen ontbreken in deze rapportage.";

		[Inject]
		protected NavigationManager NavigationManager { get; set; } = null!;
		[Inject]
		private ISettingService _settingService { get; set; } = null!;
		[Inject]
		protected IJSRuntime JSRuntime { get; set; } = null!;
		[Inject]
		protected IDossierService DossierService { get; set; } = null!;
		[Inject]
		protected IThroughputExportService ThroughputExportService { get; set; } = null!;
		[Inject]
		protected IOptions<DossierThroughputSelectionSettings> ThroughputSelectionOptions { get; set; } = null!;
		public string SearchTerm { get; set; } = "";
		public int PageSize { get; set; }

		private DossierFilterViewModel Filters { get; set; } = new DossierFilterViewModel();
		private List<DossierViewModel>? _dossiers;
		/// <summary>
		/// Dialog visibility flags: true means shown, and null means closed.
		/// </summary>
		private bool? _showCreateDossierDialog;
		private bool? _showThroughputDialog;
		private bool _isLoadingThroughputDossiers;
		private CreateDossierDialog _createDossierDialog = null!;
		private IReadOnlyList<DossierThroughputSelectionItem> _throughputItems = [];
		private IReadOnlyCollection<int> _selectedThroughputDossierIds = [];
		private DossierManagementInformationOptions _managementInformationOptions = new();
		private string? _throughputLoadErrorMessage;
		private string? _throughputLoadMoreErrorMessage;
		private bool _isLoadingMoreThroughputDossiers;
		private bool _hasMoreThroughputDossiers;
		private int _throughputPageNumber;
		/// <summary>
		/// Replaced by the configured EffectivePageSize when the dialog opens, and then by whatever
		/// page size the server returns.
		/// </summary>
		private int _throughputPageSize = DossierThroughputSelectionSettings.DefaultPageSize;
		private int _throughputTotalAvailable;
		private string? _throughputSearchTerm;
		private List<Guid>? _throughputStatusIds;
		private List<DeadlineStatus>? _throughputSelectedDeadlines;
		private DateOnly? _throughputStartDate;
		private DateOnly? _throughputEndDate;
		private bool _throughputIncludeRemovedDossiers;
		private CancellationTokenSource? _throughputSearchDebounceCancellationTokenSource;
		/// <summary>
		/// Incremented by every initial (non-append) dialog load. A response whose captured value
		/// no longer matches is discarded.
		/// </summary>
		private int _throughputLoadGeneration;
		/// <summary>
		/// The dialog's own status selection. It is seeded from the main list when the dialog opens
		/// and is never written back to it.
		/// </summary>
		private readonly HashSet<Guid> _throughputSelectedStateKeys = new();

		private readonly Debouncer _debouncer = new Debouncer(300);
		/// <summary>
		/// Maps a filter name to the handler that copies a selection into Filters.
		/// HandleFilterChangedAsync looks names up here.
		/// </summary>
		private readonly Dictionary<string, Action<List<object>>> _filterActions;

		// State filter dropdown
		private List<DossierStatusViewModel> DropDownStates { get; set; } = new List<DossierStatusViewModel>();
		/// <summary>
		/// The selected status keys are the real selection. Filters.SelectedStates is rebuilt from
		/// them whenever DropDownStates is reloaded.
		/// </summary>
		private readonly HashSet<Guid> _selectedStateKeys = new();
		private string _stateIcon { get; set; } = "bi-funnel me-2";
		private string _deadlineIcon { get; set; } = "bi-calendar me-2";
		private string _throughputStateIcon { get; set; } = "bi-funnel me-2";
		private string _throughputDeadlineIcon { get; set; } = "bi-calendar me-2";

		// Deadline filter dropdown
		private readonly List<DeadlineStatus> _dropDownDeadlines = Enum.GetValues<DeadlineStatus>().ToList();

		/// <summary>
		/// Both handlers registered here run synchronously despite their Async suffix. The refresh
		/// happens afterwards in HandleFilterChangedAsync.
		/// </summary>
		public Index()
		{
			_filterActions = new Dictionary<string, Action<List<object>>>
			{
				{ "State", items => HandleStateFilterChangedAsync(items) },
				{ "Deadline", items => HandleDeadlineFilterChangedAsync(items) }
			};
		}

		/// <summary>
		/// Fetches the tenant's statuses and re-derives SelectedStates from the kept keys, so the
		/// filter refers to the fresh objects. A key whose status is no longer returned drops out
		/// of SelectedStates but stays in _selectedStateKeys.
		/// </summary>
		private async Task LoadStates()
		{
			var dossierStatuses = await _settingService.GetDossierUserStatusesByExternalTenantIdAsync();
			DropDownStates = dossierStatuses.ToList();
			Filters.SelectedStates = DropDownStates.Where(s => _selectedStateKeys.Contains(s.Key)).ToList();
		}

		/// <summary>
		/// JS interop and the first dossier load run only after the first render. Later renders
		/// just call the base method.
		/// </summary>
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender)
			{
				await JSRuntime.InvokeVoidAsync("initializeTooltips");

				await RefreshDossiers();
				StateHasChanged();
			}
			await base.OnAfterRenderAsync(firstRender);
		}

		/// <summary>
		/// A value that does not parse as an int is ignored. A valid size jumps back to the first
		/// page, because the old page index may not exist at the new size.
		/// </summary>
		private async void OnPageSizeChanged(ChangeEventArgs e)
		{
			if (int.TryParse(e.Value?.ToString(), out var size))
			{
				_pageSize = size;
				_pageNumber = 0;
				await RefreshDossiers();
				StateHasChanged();
			}
		}

		private async Task HandleKeyDown(KeyboardEventArgs e)
		{
			if (e.Key == "Enter" || e.Key == "NumpadEnter")
			{
				_pageNumber = 0;
				await RefreshDossiers();
			}
			else
			{
				// Debounce for other keystrokes (auto-search with 300ms delay)
				_pageNumber = 0;
				_debouncer.Debounce(async () => await RefreshDossiers());
			}
		}

		/// <summary>
		/// Loads the current page with the current filters, then reloads the status dropdown. Every
		/// filter, paging and dialog action in the main list ends up here.
		/// </summary>
		private async Task RefreshDossiers()
		{
			var (searchTerm, thisDossierStates, deadlines) = GetCurrentDossierFilters();
			var (dossierViewModels, totalcount, _) = await DossierService.GetDossiers(searchTerm, thisDossierStates, deadlines, pageNumber: _pageNumber, pageSize: _pageSize);
			_dossiers = dossierViewModels;
			_totalCount = totalcount;
			_dossiers = dossierViewModels;
			// A search term or at least one deadline marks the list as searching. A status filter
			// alone does not.
			_isSearching = searchTerm != null || Filters.SelectedDeadlines?.Count > 0;
			await InvokeAsync(StateHasChanged);

			await LoadStates();
		}

		/// <summary>
		/// Turns the UI state into query arguments. A blank search term becomes null, and an empty
		/// status or deadline selection becomes null, which is passed on as no filter.
		/// </summary>
		private (string? SearchTerm, List<Guid>? StateIds, List<DeadlineStatus>? Deadlines) GetCurrentDossierFilters()
		{
			var searchTerm = string.IsNullOrWhiteSpace(SearchTerm) ? null : SearchTerm;
			var thisDossierStates = Filters.SelectedStates?.Count != 0
				? Filters.SelectedStates.Select(s => s.Key).ToList()
				: null;
			var deadlines = Filters.SelectedDeadlines?.Count != 0
				? Filters.SelectedDeadlines
				: null;

			return (searchTerm, thisDossierStates, deadlines);
		}

		private static bool IsChecked(Guid key, HashSet<Guid> selected)
		{
			return selected.Contains(key);
		}

		/// <summary>
		/// Clears the status keys and routes the empty selection through the same path as a toggle,
		/// so the page resets and the list reloads.
		/// </summary>
		private async void ClearStateFilters()
		{
			_selectedStateKeys.Clear();
			_stateIcon = BuildStateIcon(_selectedStateKeys);
			await HandleFilterChangedAsync<object>("State", _selectedStateKeys.Cast<object>().ToList());
		}

		private async void ClearDeadlineFilters()
		{
			Filters.SelectedDeadlines.Clear();
			_deadlineIcon = BuildDeadlineIcon(Filters.SelectedDeadlines);
			await HandleFilterChangedAsync<object>("Deadline", Filters.SelectedDeadlines.Cast<object>().ToList());
		}

		/// <summary>
		/// An unknown filterType does nothing: no page reset and no refresh. For a known type, the
		/// handler updates Filters first, then the page is reset to 0 and the list is refetched.
		/// </summary>
		private async Task HandleFilterChangedAsync<T>(string filterType, List<T> selectedItems)
		{
			if (_filterActions.TryGetValue(filterType, out var action))
			{
				action(selectedItems.Cast<object>().ToList());
				_pageNumber = 0;
				await RefreshDossiers();
			}
		}

		/// <summary>
		/// Copies the keys into _selectedStateKeys and keeps only the statuses present in
		/// DropDownStates. Keys without a loaded status are not sent to the server.
		/// </summary>
		private void HandleStateFilterChangedAsync(List<object> selectedKeys)
		{
			var keys = selectedKeys.Cast<Guid>().ToHashSet();

			_selectedStateKeys.Clear();
			foreach (var k in keys) _selectedStateKeys.Add(k);

			var selection = DropDownStates
				.Where(state => _selectedStateKeys.Contains(state.Key))
				.ToList();

			_pageNumber = 0;
			Filters.SelectedStates = selection;
		}

		private void HandleDeadlineFilterChangedAsync(List<object> selectedItems)
		{
			Filters.SelectedDeadlines = selectedItems.Cast<DeadlineStatus>().ToList();
		}

		/// <summary>
		/// Remove returns false when the key was absent, and then it is added. So each call flips
		/// the key in or out of the selection.
		/// </summary>
		private async void ToggleState(Guid key)
		{
			if (!_selectedStateKeys.Remove(key))
				_selectedStateKeys.Add(key);

			_stateIcon = BuildStateIcon(_selectedStateKeys);
			await HandleFilterChangedAsync<object>("State", _selectedStateKeys.Cast<object>().ToList());
		}

		private async void ToggleDeadline(DeadlineStatus status)
		{
			if (!Filters.SelectedDeadlines.Remove(status))
				Filters.SelectedDeadlines.Add(status);

			_deadlineIcon = BuildDeadlineIcon(Filters.SelectedDeadlines);
			await HandleFilterChangedAsync<object>("Deadline", Filters.SelectedDeadlines.Cast<object>().ToList());
		}

		/// <summary>
		/// The dialog component reference must be bound before this runs. Workflows are loaded
		/// before the dialog is made visible, so it opens populated.
		/// </summary>
		private async void ShowCreateDossierDialog()
		{
			if (_createDossierDialog is null)
				throw new InvalidOperationException("Ref to _createDossierDialog is required!");

			await _createDossierDialog.LoadWorkflows();
			_showCreateDossierDialog = true;
			StateHasChanged();
		}

		/// <summary>
		/// Marks the dialog as closed and reloads the list, so a newly created dossier appears.
		/// </summary>
		private async Task CreateDossierDialogClosed()
		{
			_showCreateDossierDialog = null;
			await RefreshDossiers();
		}

		/// <summary>
		/// Opens the throughput dialog with a fully reset state. The main list's current filters
		/// are copied in as the starting point, and then the first page is loaded.
		/// </summary>
		private async Task ShowThroughputDialog()
		{
			// The dialog's status filter needs the status list. It is fetched here if the main
			// page has not loaded it yet.
			if (DropDownStates.Count == 0)
				await LoadStates();

			_showThroughputDialog = true;
			_isLoadingThroughputDossiers = true;
			_isLoadingMoreThroughputDossiers = false;
			_hasMoreThroughputDossiers = false;
			_throughputPageNumber = 0;
			_throughputPageSize = ThroughputSelectionOptions.Value.EffectivePageSize;
			_throughputTotalAvailable = 0;
			_selectedThroughputDossierIds = [];
			_throughputItems = [];
			_throughputLoadErrorMessage = null;
			_throughputLoadMoreErrorMessage = null;
			_managementInformationOptions = new();

			var (searchTerm, statusIds, deadlines) = GetCurrentDossierFilters();
			_throughputSearchTerm = searchTerm;
			// The spread makes new lists, so later dialog toggles do not change the main list's
			// Filters.SelectedDeadlines.
			_throughputStatusIds = statusIds is null ? null : [.. statusIds];
			_throughputSelectedDeadlines = deadlines is null ? null : [.. deadlines];
			_throughputSelectedStateKeys.Clear();
			foreach (var statusKey in _throughputStatusIds ?? [])
				_throughputSelectedStateKeys.Add(statusKey);
			UpdateThroughputFilterIcons();
			_throughputStartDate = null;
			_throughputEndDate = null;
			_throughputIncludeRemovedDossiers = false;

			// Renders the open dialog with its loading state before the first request runs.
			StateHasChanged();

			try
			{
				await LoadThroughputDossiersPage(0, isInitialLoad: true);
			}
			catch
			{
				_throughputItems = [];
				_selectedThroughputDossierIds = [];
				_throughputLoadErrorMessage = "Het laden van de dossiers is mislukt. Probeer het opnieuw.";
			}
		}

		/// <summary>
		/// Cancels any pending search reload first, so a delayed reload cannot fire against a
		/// closed dialog. Then every dialog field goes back to its closed default.
		/// </summary>
		private Task CloseThroughputDialog()
		{
			CancelThroughputSearchDebounce();
			_showThroughputDialog = null;
			_selectedThroughputDossierIds = [];
			_throughputItems = [];
			_throughputLoadErrorMessage = null;
			_throughputLoadMoreErrorMessage = null;
			_managementInformationOptions = new();
			_isLoadingMoreThroughputDossiers = false;
			_hasMoreThroughputDossiers = false;
			_throughputPageNumber = 0;
			_throughputTotalAvailable = 0;
			_throughputSearchTerm = null;
			_throughputStatusIds = null;
			_throughputSelectedDeadlines = null;
			_throughputStartDate = null;
			_throughputEndDate = null;
			_throughputIncludeRemovedDossiers = false;
			_throughputSelectedStateKeys.Clear();
			UpdateThroughputFilterIcons();
			return Task.CompletedTask;
		}

		/// <summary>
		/// Ignored when no more pages exist or any load is running. For example, repeated scroll
		/// triggers during a fetch start only one request.
		/// </summary>
		private async Task LoadMoreThroughputDossiers()
		{
			if (!_hasMoreThroughputDossiers || _isLoadingThroughputDossiers || _isLoadingMoreThroughputDossiers)
				return;

			await LoadThroughputDossiersPage(_throughputPageNumber + 1, isInitialLoad: false);
		}

		/// <summary>
		/// Fetches one dialog page with the dialog's filters. An initial load replaces the items
		/// and starts a new generation. A load-more appends to the items and keeps the current
		/// generation, so a filter reload started meanwhile makes its response stale.
		/// </summary>
		private async Task LoadThroughputDossiersPage(int pageNumber, bool isInitialLoad)
		{
			if (isInitialLoad)
			{
				_throughputLoadGeneration++;
				_isLoadingThroughputDossiers = true;
				_isLoadingMoreThroughputDossiers = false;
			}
			else
			{
				_isLoadingMoreThroughputDossiers = true;
				_throughputLoadMoreErrorMessage = null;
			}

			var loadGeneration = _throughputLoadGeneration;

			try
			{
				var result = await DossierService.GetDossiersForThroughputSelectionPage(
					searchTerm: _throughputSearchTerm,
					statusIds: _throughputStatusIds,
					deadlines: _throughputSelectedDeadlines,
					createdFrom: _throughputStartDate,
					createdTo: _throughputEndDate,
					includeRemovedDossiers: _throughputIncludeRemovedDossiers,
					pageNumber: pageNumber,
					pageSize: _throughputPageSize);

				// Example: load A starts as generation 1, then a filter change starts load B as
				// generation 2. When A returns, 1 does not equal 2, so A's items are dropped, and
				// its finally block leaves B's loading flag alone.
				if (loadGeneration != _throughputLoadGeneration)
					return;

				var items = result.Dossiers.Select(MapThroughputSelectionItem).ToList();
				if (isInitialLoad)
				{
					_throughputItems = items;
				}
				else
				{
					// Pages can overlap when data changes between requests. Appended items whose
					// DossierId is already listed are skipped.
					var existingIds = _throughputItems.Select(item => item.DossierId).ToHashSet();
					_throughputItems = _throughputItems
						.Concat(items.Where(item => !existingIds.Contains(item.DossierId)))
						.ToList();
				}

				// The server's paging values are adopted, so the next load-more asks for
				// result.PageNumber + 1 with the size the server used.
				_throughputPageNumber = result.PageNumber;
				_throughputPageSize = result.PageSize;
				_throughputTotalAvailable = result.TotalAvailable;
				_hasMoreThroughputDossiers = result.HasMoreItems;
			}
			catch
			{
				if (loadGeneration != _throughputLoadGeneration)
					return;

				// Initial-load failures go to the caller, which shows the full error. A failed
				// load-more keeps the loaded items and shows a retry hint instead.
				if (isInitialLoad)
					throw;

				_throughputLoadMoreErrorMessage = "Het laden van meer dossiers is mislukt. Probeer opnieuw door verder te scrollen.";
			}
			finally
			{
				if (loadGeneration != _throughputLoadGeneration)
				{
					// A newer load owns the loading flags.
				}
				else if (isInitialLoad)
				{
					_isLoadingThroughputDossiers = false;
				}
				else
				{
					_isLoadingMoreThroughputDossiers = false;
				}

				// Renders even for a stale load, so the UI reflects whatever state is current.
				await InvokeAsync(StateHasChanged);
			}
		}

		private DossierThroughputSelectionItem MapThroughputSelectionItem(DossierThroughputViewModel dossier)
		{
			return MapThroughputSelectionItem(dossier, ThroughputSelectionOptions.Value.MetricsAvailableFrom);
		}

		/// <summary>
		/// Copies the view model into the selection item the dialog component uses. The single
		/// metric and the snapshots are kept only when IsMetricAvailable accepts their date.
		/// </summary>
		private static DossierThroughputSelectionItem MapThroughputSelectionItem(
			DossierThroughputViewModel dossier,
			DateOnly? metricsAvailableFrom)
		{
			// A null Metric gives a null date, which counts as unavailable. So
			// MapManagementInformationMetric is never called with null here.
			var metric = IsMetricAvailable(dossier.Metric?.Date, metricsAvailableFrom)
				? MapManagementInformationMetric(dossier.Metric)
				: null;
			var metricSnapshots = dossier.MetricSnapshots
				.Where(snapshot => IsMetricAvailable(snapshot.Date, metricsAvailableFrom))
				.Select(MapManagementInformationMetric)
				.ToList();

			return new DossierThroughputSelectionItem
			{
				DossierId = dossier.DossierId,
				DossierName = dossier.DossierName,
				Status = dossier.Status,
				CreatedAtUtc = dossier.CreatedAtUtc,
				StartedAtUtc = dossier.StartedAtUtc,
				EndedAtUtc = dossier.EndedAtUtc,
				Deadline = dossier.Deadline,
				TotalThroughputSeconds = dossier.TotalThroughputSeconds,
				Comment = dossier.Comment,
				Metric = metric,
				MetricSnapshots = metricSnapshots,
				StatusRows = dossier.StatusRows.Select(row => new DossierThroughputStatusHistorySelectionItem
				{
					StatusHistoryId = row.StatusHistoryId,
					Status = row.Status,
					Start = row.Start,
					End = row.End,
					DurationSeconds = row.DurationSeconds,
					Comment = row.Comment
				}).ToList()
			};
		}

		/// <summary>
		/// A metric needs a date. With a cut-off set, the date must be on or after it: a metric
		/// dated one day before the cut-off is dropped, and one dated on the cut-off day is kept.
		/// With no cut-off, every dated metric is kept.
		/// </summary>
		private static bool IsMetricAvailable(DateOnly? metricDate, DateOnly? metricsAvailableFrom)
		{
			return metricDate is not null && (metricsAvailableFrom is null || metricDate.Value >= metricsAvailableFrom.Value);
		}

		/// <summary>
		/// Field-by-field copy. Note that TotalRemovedDocuments is taken from metric.TotalRemoved.
		/// </summary>
		private static DossierManagementInformationMetricSelectionItem MapManagementInformationMetric(
			DossierMetricViewModel metric)
		{
			return new DossierManagementInformationMetricSelectionItem
			{
				MetricDate = metric.Date,
				TotalInNew = metric.TotalInNew,
				TotalValidationReady = metric.TotalValidationReady,
				TotalSaved = metric.TotalSaved,
				TotalError = metric.TotalError,
				TotalFailure = metric.TotalFailure,
				TotalAnonymized = metric.TotalAnonymized,
				TotalProcessingCombined = metric.TotalProcessingCombined,
				TotalAnonymizedCombined = metric.TotalAnonymizedCombined,
				Total = metric.Total,
				TotalStartPages = metric.TotalStartPages,
				TotalRemovedPages = metric.TotalRemovedPages,
				TotalRemainingPages = metric.TotalRemainingPages,
				TotalOriginalDocuments = metric.TotalOriginalDocuments,
				TotalRemainingDocuments = metric.TotalRemainingDocuments,
				TotalDeduplicatedDocuments = metric.TotalDeduplicatedDocuments,
				TotalRemovedDocuments = metric.TotalRemoved,
				TotalPermanentlyDeletedDocuments = metric.TotalPermanentlyDeletedDocuments,
				TotalInvolvedUsers = metric.TotalInvolvedUsers
			};
		}

		/// <summary>
		/// Restarts the dialog list from page 0 with the current dialog filters. The selection is
		/// cleared, because selected ids may not be in the new results.
		/// </summary>
		private async Task ReloadThroughputDossiersFromFilters()
		{
			_throughputPageNumber = 0;
			_throughputTotalAvailable = 0;
			_selectedThroughputDossierIds = [];
			_throughputItems = [];
			_throughputLoadErrorMessage = null;
			_throughputLoadMoreErrorMessage = null;
			_hasMoreThroughputDossiers = false;
			// An empty status selection is sent as null, meaning no status filter.
			_throughputStatusIds = _throughputSelectedStateKeys.Count == 0
				? null
				: [.. _throughputSelectedStateKeys];

			try
			{
				await LoadThroughputDossiersPage(0, isInitialLoad: true);
			}
			catch
			{
				_throughputItems = [];
				_throughputLoadErrorMessage = "Het laden van de dossiers is mislukt. Probeer het opnieuw.";
			}
		}

		/// <summary>
		/// For explicit actions that must not wait for, or be followed by, a pending debounced
		/// search reload.
		/// </summary>
		private async Task ReloadThroughputDossiersFromFiltersImmediately()
		{
			CancelThroughputSearchDebounce();
			await ReloadThroughputDossiersFromFilters();
		}

		/// <summary>
		/// Only stores the term and schedules a reload. Each keystroke replaces the previously
		/// scheduled one.
		/// </summary>
		private Task OnThroughputSearchInput(ChangeEventArgs args)
		{
			_throughputSearchTerm = args.Value?.ToString();
			QueueThroughputSearchReload();
			return Task.CompletedTask;
		}

		/// <summary>
		/// The reload task is started without awaiting. Its cancellation is handled inside
		/// ReloadThroughputDossiersAfterSearchDebounceAsync.
		/// </summary>
		private void QueueThroughputSearchReload()
		{
			CancelThroughputSearchDebounce();
			_throughputSearchDebounceCancellationTokenSource = new CancellationTokenSource();
			_ = ReloadThroughputDossiersAfterSearchDebounceAsync(_throughputSearchDebounceCancellationTokenSource.Token);
		}

		/// <summary>
		/// Example: keystrokes at 0, 150 and 300 ms each cancel the previous delay, so only the
		/// last one reloads, at 700 ms. The token and the dialog flag are checked again on the
		/// renderer's context, because cancellation or closing can happen after the delay ends.
		/// </summary>
		private async Task ReloadThroughputDossiersAfterSearchDebounceAsync(CancellationToken cancellationToken)
		{
			try
			{
				await Task.Delay(ThroughputSearchDebounceMilliseconds, cancellationToken);
				await InvokeAsync(async () =>
				{
					if (!cancellationToken.IsCancellationRequested && _showThroughputDialog == true)
						await ReloadThroughputDossiersFromFilters();
				});
			}
			catch (OperationCanceledException)
			{
				// A newer search term replaced this pending reload.
			}
		}

		/// <summary>
		/// Does nothing when no reload is pending. The source is cancelled before it is disposed,
		/// so the waiting delay ends with OperationCanceledException.
		/// </summary>
		private void CancelThroughputSearchDebounce()
		{
			_throughputSearchDebounceCancellationTokenSource?.Cancel();
			_throughputSearchDebounceCancellationTokenSource?.Dispose();
			_throughputSearchDebounceCancellationTokenSource = null;
		}

		/// <summary>
		/// The list starts as null, meaning no deadline filter, and is created on the first toggle.
		/// </summary>
		private async Task ToggleThroughputDeadline(DeadlineStatus deadlineStatus)
		{
			_throughputSelectedDeadlines ??= [];
			if (!_throughputSelectedDeadlines.Remove(deadlineStatus))
				_throughputSelectedDeadlines.Add(deadlineStatus);

			_throughputDeadlineIcon = BuildDeadlineIcon(_throughputSelectedDeadlines);
			await ReloadThroughputDossiersFromFilters();
		}

		/// <summary>
		/// Null rather than an empty list, matching the no-filter value used everywhere else.
		/// </summary>
		private async Task ClearThroughputDeadlineFilters()
		{
			_throughputSelectedDeadlines = null;
			_throughputDeadlineIcon = BuildDeadlineIcon(_throughputSelectedDeadlines);
			await ReloadThroughputDossiersFromFilters();
		}

		private async Task ToggleThroughputState(Guid statusKey)
		{
			if (!_throughputSelectedStateKeys.Remove(statusKey))
				_throughputSelectedStateKeys.Add(statusKey);

			_throughputStateIcon = BuildStateIcon(_throughputSelectedStateKeys);
			await ReloadThroughputDossiersFromFilters();
		}

		private async Task ClearThroughputStateFilters()
		{
			_throughputSelectedStateKeys.Clear();
			_throughputStateIcon = BuildStateIcon(_throughputSelectedStateKeys);
			await ReloadThroughputDossiersFromFilters();
		}

		/// <summary>
		/// Keeps both dialog filter icons in line with the dialog selections after they are reset
		/// or seeded.
		/// </summary>
		private void UpdateThroughputFilterIcons()
		{
			_throughputDeadlineIcon = BuildDeadlineIcon(_throughputSelectedDeadlines);
			_throughputStateIcon = BuildStateIcon(_throughputSelectedStateKeys);
		}

		private static string BuildStateIcon(IReadOnlyCollection<Guid>? selectedStateKeys)
		{
			// No selected state gives the plain funnel, any selection the filled funnel.
			return selectedStateKeys is { Count: > 0 } ? "bi-funnel-fill me-2" : "bi-funnel me-2";
		}

		/// <summary>
		/// No selection or an empty one shows the plain calendar, exactly one shows the
		/// single-event icon, and two or more show the range icon.
		/// </summary>
		private static string BuildDeadlineIcon(IEnumerable<DeadlineStatus>? selectedDeadlines)
		{
			return selectedDeadlines?.Count() switch
			{
				null or 0 => "bi-calendar me-2",
				1 => "bi-calendar2-event-fill me-2",
				_ => "bi-calendar-range-fill me-2"
			};
		}

		/// <summary>
		/// An empty or unparsable value becomes null and removes that bound.
		/// </summary>
		private async Task OnThroughputStartDateChanged(ChangeEventArgs args)
		{
			_throughputStartDate = ParseDateOnly(args.Value?.ToString());
			await ReloadThroughputDossiersFromFilters();
		}

		private async Task OnThroughputEndDateChanged(ChangeEventArgs args)
		{
			_throughputEndDate = ParseDateOnly(args.Value?.ToString());
			await ReloadThroughputDossiersFromFilters();
		}

		/// <summary>
		/// Any value that does not parse as true leaves removed dossiers excluded.
		/// </summary>
		private async Task OnThroughputIncludeRemovedChanged(ChangeEventArgs args)
		{
			_throughputIncludeRemovedDossiers = bool.TryParse(args.Value?.ToString(), out var includeRemoved) && includeRemoved;
			await ReloadThroughputDossiersFromFilters();
		}

		/// <summary>
		/// Accepts only the exact yyyy-MM-dd form in the invariant culture. Anything else,
		/// including null, gives null.
		/// </summary>
		private static DateOnly? ParseDateOnly(string? value)
		{
			return DateOnly.TryParseExact(
				value,
				"yyyy-MM-dd",
				CultureInfo.InvariantCulture,
				DateTimeStyles.None,
				out var parsedDate)
				? parsedDate
				: null;
		}

		/// <summary>
		/// The inverse of ParseDateOnly. Null gives an empty string.
		/// </summary>
		private static string FormatDate(DateOnly? date)
		{
			return date?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;
		}

		private Task OnThroughputSelectionChanged(IReadOnlyCollection<int> selectedDossierIds)
		{
			_selectedThroughputDossierIds = selectedDossierIds;
			return Task.CompletedTask;
		}

		private Task OnManagementInformationOptionsChanged(DossierManagementInformationOptions options)
		{
			_managementInformationOptions = options;
			return Task.CompletedTask;
		}

		/// <summary>
		/// Only dossiers present in the loaded items can be exported: selected ids with no loaded
		/// item are dropped. The dialog closes, and its state is cleared, only after the export
		/// call completes.
		/// </summary>
		private async Task ExportThroughputSelection()
		{
			var selectedIds = _selectedThroughputDossierIds.ToHashSet();
			var selectedDossiers = _throughputItems
				.Where(item => selectedIds.Contains(item.DossierId))
				.ToList();

			await ThroughputExportService.ExportAsync(selectedDossiers, _managementInformationOptions);
			await CloseThroughputDialog();
		}

		#region Page navigation

		private int _pageNumber = 0;
		private int _pageSize = 10;
		private int _totalCount = 0;
		private bool _isSearching { get; set; }
		private bool _isEditingPage = false;
		private int _inputPage = 1;
		/// <summary>
		/// The highest zero-based page index, not a page count. For example, 25 dossiers at 10 per
		/// page gives 24 / 10 = 2, so the indexes are 0 to 2. With 0 dossiers, integer division
		/// gives -1 / 10 = 0.
		/// </summary>
		private int TotalPages => Math.Max((_totalCount - 1) / _pageSize, 0);
		private static List<int> _pageSizes => new() { 10, 20, 50, 100 };

		/// <summary>
		/// Takes a one-based page number. Out-of-range pages are ignored, for example page 4 when
		/// TotalPages is 2, because index 3 is greater than 2.
		/// </summary>
		private async Task GoToPageAsync(int page)
		{
			var index = page - 1;
			if (index >= 0 && index <= TotalPages)
			{
				_pageNumber = index;
				_inputPage = page;
				await RefreshDossiers();
			}
		}

		/// <summary>
		/// _inputPage is kept one-based to match the page number shown while the user edits it.
		/// </summary>
		private async Task PreviousPageAsync()
		{
			if (_pageNumber > 0)
			{
				_pageNumber--;
				_inputPage = _pageNumber + 1;
				await RefreshDossiers();
			}
		}

		private async Task NextPageAsync()
		{
			if (_pageNumber < TotalPages)
			{
				_pageNumber++;
				_inputPage = _pageNumber + 1;
				await RefreshDossiers();
			}
		}

		private void EnablePageEdit()
		{
			_inputPage = _pageNumber + 1;
			_isEditingPage = true;
		}

		/// <summary>
		/// Edit mode ends even when the typed page is out of range. In that case the list stays on
		/// its current page and the typed number remains in _inputPage.
		/// </summary>
		private async Task SubmitPageEditAsync()
		{
			_isEditingPage = false;
			await GoToPageAsync(_inputPage);
		}

		/// <summary>
		/// Only Enter submits. Other keys leave edit mode open.
		/// </summary>
		private async Task HandlePageInputKeyDownAsync(KeyboardEventArgs e)
		{
			if (e.Key == "Enter")
			{
				_isEditingPage = false;
				await GoToPageAsync(_inputPage);
			}
		}
		#endregion
		/// <summary>
		/// Disposes the main list's debouncer and cancels any pending dialog search reload, so no
		/// reload runs after the component is gone.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				_debouncer?.Dispose();
				CancelThroughputSearchDebounce();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
