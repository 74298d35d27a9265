/*
 * A Blazor page for one dossier that shows its current statistics, its log lines and a chart of
 * metrics over a date range, with the chart reloaded every 30 seconds. After the first render it
 * loads the current statistics, the logs and the chart data in that order, then starts a periodic
 * timer whose loop keeps refreshing the chart until DisposeAsync cancels the shared token source.
 * Each loader catches HttpRequestException: a 403 shows a warning toast and navigates to the base
 * URI, and any other status is logged and shown as a toast.
 */
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaChart;
using Brateria.DossierManager.Portal.ComponentLibrary.Extensions;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using Brateria.DossierManager.Portal.Common.Extensions;
using Brateria.DossierManager.Portal.Common.Toast;
using Brateria.DossierManager.Portal.Core.Dossiers.Services;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.DossierManager.Portal.Core.Extensions;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace Brateria.DossierManager.Portal.Dossiers.Pages;

[Authorize(Roles = "IsTenantAdministrator, IsTenantCoordinator,IsTenantHandler, IsReadOnly")]
public partial class Dossier : ComponentBase, IAsyncDisposable
{
    private System.Threading.PeriodicTimer? _statsTimer;
    private System.Threading.CancellationTokenSource? _statsCts;
    /// <summary>
    /// Set when a chart refresh fails and cleared when one succeeds, so repeated failures from the
    /// timer loop raise only one toast until a refresh succeeds again.
    /// </summary>
    private bool _lastStatsFailed;

    [Parameter]
    public int DossierId { get; set; }

    [Inject]
    protected IDossierMetricService DossierMetricService { get; set; } = default!;

    [Inject]
    private IDossierService _dossierService { get; set; } = default!;

    private bool _statisticsLoading { get; set; }
    private EvviviaChart<DossierMetricViewModel>? _metricChart { get; set; }

    /// <summary>
    /// Defaults to the first day of the current local month, while EndDate stays null unless it is
    /// set.
    /// </summary>
    private DateOnly StartDate { get; set; } = DateOnly.FromDateTime(new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1));
    private DateOnly? EndDate { get; set; }
    public DossierMetricViewModel? CurrentStatistics { get; set; }
    public IEnumerable<DossierMetricViewModel> DossierMetricViewModels { get; set; } = new List<DossierMetricViewModel>();
    public List<FrequencyNameModel> FreqEnumData { get; set; } = [];

    /// <summary>
    /// Starts as Daily, the first enum member, so RefreshStatistics passes false for both the
    /// monthly and weekly flags until this changes.
    /// </summary>
    private Frequency _currFrequency { get; set; }
    public List<ChartConfiguration> ChartConfigurations { get; set; }
    public class FrequencyNameModel
    {
        public Frequency Frequency { get; set; }
        public string Name { get; set; }
    }

    private LogsViewModel? DossierLogs { get; set; }

    [Inject]
    private ToastService? _toastService { get; set; }
    [Inject] protected IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private ILogger<Dossier> _logger { get; set; } = default!;
    [Inject]
    private NavigationManager NavigationManager { get; set; }

    /// <summary>
    /// Fixed to Bar, so updateChartConfig picks _colours_bar and RefreshStatistics never calls
    /// TransformMetrics.
    /// </summary>
    private readonly ChartSeriesType _chartType = ChartSeriesType.Bar;
    private static readonly string[] _colours_bar = [ChartColour.ECM_Primary.GetHexValue(), ChartColour.ECM_Secondary.GetHexValue(), ChartColour.ECM_Succes.GetHexValue(), ChartColour.ECM_Error.GetHexValue()];
    private static readonly string[] _colours_area = [ ChartColour.ECM_Secondary.GetHexValue(), ChartColour.ECM_Primary.GetHexValue(), ChartColour.ECM_Processing.GetHexValue(), ChartColour.ECM_Error.GetHexValue()];
    private static string[] _colours { get; set; } = _colours_area;

    /// <summary>
    /// The Description attributes supply the Dutch display names that OnInitialized reads through
    /// GetDescription.
    /// </summary>
    public enum Frequency
    {
        [System.ComponentModel.Description("Dagelijks")]
        Daily,
        [System.ComponentModel.Description("Wekelijks")]
        Weekly,
        [System.ComponentModel.Description("Maandelijks")]
        Monthly
    }

    /// <summary>
    /// Rebuilds the four series, taking each colour by its position in the chosen palette. Three
    /// series share Stack1 and stack on top of each other, while Total sits alone in Stack2 as its
    /// own column. With Bar, the "Totaal" series gets the hex value of ECM_Succes.
    /// </summary>
    public void updateChartConfig()
    {
        var currColour = _chartType == ChartSeriesType.Area ? _colours_area : _colours_bar;
        ChartConfigurations = new List<ChartConfiguration>()
        {
            new () {Name = "In Behandeling", Field = "TotalProcessingCombined", StackName="Stack1", Color=currColour[0]},
            new () {Name = "Geanonimiseerd", Field = "TotalAnonymizedCombined", StackName="Stack1", Color=currColour[1]},
            new () {Name = "Totaal", Field = "Total", ShowableField = "TotalFormatted", StackName="Stack2", Color=currColour[2]},
            new () {Name = "Uitval", Field = "TotalFailure", StackName="Stack1", Color=currColour[3]},
        };
    }

    /// <summary>
    /// Wraps the inner text of each {...} segment in strong tags after HTML-encoding it. For
    /// example, "Step {a&lt;b} done" becomes "Step &lt;strong&gt;a&amp;lt;b&lt;/strong&gt; done".
    /// Text outside the braces passes unchanged into the MarkupString, and null input returns null.
    /// </summary>
    public MarkupString? FormatLogLine(string? input)
    {
        if (input is null)
            return null;

        // The pattern [^}]* also matches empty braces, so "{}" becomes an empty strong element.
        // With nested braces, "{a{b}c}" bolds "a{b" and leaves "c}" as it is.
        var withBold = new Regex(@"\{([^}]*)\}").Replace(input, match =>
        {
            var inner = match.Groups[1].Value;
            var safeInner = WebUtility.HtmlEncode(inner);
            return $"<strong>{safeInner}</strong>";
        });

        return (MarkupString)withBold;
    }

    protected override void OnInitialized()
    {
        // Adds one entry per enum value in declaration order: Daily, Weekly, Monthly.
        foreach (Frequency frequency in Enum.GetValues(typeof(Frequency)))
        {
            FreqEnumData.Add(new FrequencyNameModel
                {
                    Name = frequency.GetDescription(),
                    Frequency = frequency
                }
            );
        }
        // Builds the chart series before the first render so the chart has a configuration to bind
        // to.
        updateChartConfig();
        base.OnInitialized();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loading runs only after the first render because RefreshStatistics needs the
        // _metricChart reference, which exists only once the component has rendered.
        if (firstRender)
        {
            // Made before the initial loads, so a page disposed while they run has it cancelled
            // and starts no timer.
            _statsCts = new System.Threading.CancellationTokenSource();
            await JSRuntime.InvokeVoidAsync("refreshTooltips");
            // The loads are awaited one after another, so a 403 in an earlier load still lets the
            // later loads run.
            await GetCurrentStatistics();
            await GetDossierLogs();
            await RefreshStatistics();
            if (_statsCts.IsCancellationRequested)
            {
                return;
            }

            // The first tick comes 30 seconds after this point, because the initial refresh has
            // already run.
            _statsTimer = new System.Threading.PeriodicTimer(TimeSpan.FromSeconds(30));
            // The task is discarded, so this loop must catch its own shutdown exceptions, which it
            // does for cancellation, JS disconnection and disposal.
            _ = AutoRefreshStatisticsLoop(_statsCts.Token);
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// On each tick it clears the tooltips, reloads the chart data and re-renders. Cancelling the
    /// token makes WaitForNextTickAsync throw OperationCanceledException, which ends the loop.
    /// </summary>
    private async Task AutoRefreshStatisticsLoop(System.Threading.CancellationToken token)
    {
        try
        {
            while (await _statsTimer!.WaitForNextTickAsync(token))
            {
                await JSRuntime.InvokeVoidAsync("cleanupTooltips");
                await RefreshStatistics();
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (OperationCanceledException)
        {
            // Timer disposed; shutting down.
        }
        catch (JSDisconnectedException)
        {
            // User closed the page.
        }
        catch (ObjectDisposedException)
        {
            // Component disposed mid-await.
        }
    }

    /// <summary>
    /// The finally block re-renders whether the load succeeded or failed. On failure,
    /// CurrentStatistics keeps its previous value, which is null on the first load. Exceptions
    /// other than HttpRequestException propagate after that render.
    /// </summary>
    private async Task GetCurrentStatistics()
    {
        try
        {
            try
            {
                CurrentStatistics = await DossierMetricService.GetCurrentStatisticsByDossierId(DossierId);
            }
            catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.Forbidden)
            {
                _toastService?.OpenWarningToast("Er zijn mogelijk meerdere omgevingen actief. Sluit deze eerst en probeer het daarna opnieuw.",
                    "Je kunt dit dossier nu niet openen. ");
                NavigationManager.NavigateTo(NavigationManager.BaseUri, forceLoad: false);
            }
            catch (HttpRequestException ex)
            {
                _logger.LogWarning(ex, "Failed to load current statistics for dossier {DossierId} (status {StatusCode}).", DossierId, ex.StatusCode);
                _toastService?.OpenWarningToast("Het laden van de statistieken is mislukt. Probeer het opnieuw.", "Laden mislukt");
            }
        }
        finally
        {
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Follows the same error pattern as GetCurrentStatistics. On failure, DossierLogs keeps its
    /// previous value.
    /// </summary>
    private async Task GetDossierLogs()
    {
        try
        {
            try
            {
                DossierLogs = await _dossierService.GetDossierLogs(DossierId);
            }
            catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.Forbidden)
            {
                _toastService?.OpenWarningToast("Er zijn mogelijk meerdere omgevingen actief. Sluit deze eerst en probeer het daarna opnieuw.",
                    "Je kunt dit dossier nu niet openen. ");
                NavigationManager.NavigateTo(NavigationManager.BaseUri, forceLoad: false);
            }
            catch (HttpRequestException ex)
            {
                _logger.LogWarning(ex, "Failed to load dossier logs for dossier {DossierId} (status {StatusCode}).", DossierId, ex.StatusCode);
                _toastService?.OpenWarningToast("Het laden van de dossierlogboeken is mislukt. Probeer het opnieuw.", "Laden mislukt");
            }
        }
        finally
        {
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Sets the loading flag and renders before the fetch so the chart can show its loading state.
    /// The finally block clears the flag on every path. A missing chart reference throws
    /// InvalidOperationException, which no catch here handles.
    /// </summary>
    private async Task RefreshStatistics()
    {
        _statisticsLoading = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            if (_metricChart is null)
                throw new InvalidOperationException("Ref to _metricChart is required!");
            // The frequency becomes two flags: Monthly sends (true, false), Weekly sends (false,
            // true), and Daily sends both false.
            var isMonthly = _currFrequency == Frequency.Monthly;
            var isWeekly = _currFrequency == Frequency.Weekly;

            var viewModels = await DossierMetricService.GetStatisticsByDossierId(DossierId, StartDate, EndDate, isMonthly, isWeekly);
            var transformedViewModels = _chartType == ChartSeriesType.Area ? TransformMetrics(viewModels) : viewModels;
            DossierMetricViewModels = transformedViewModels;
            _lastStatsFailed = false;
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.Forbidden)
        {
            _toastService?.OpenWarningToast("Er zijn mogelijk meerdere omgevingen actief. Sluit deze eerst en probeer het daarna opnieuw.",
                "Je kunt dit dossier nu niet openen. ");
            NavigationManager.NavigateTo(NavigationManager.BaseUri, forceLoad: false);
        }
        catch (HttpRequestException ex)
        {
            _logger.LogWarning(ex, "Failed to load statistics for dossier {DossierId} (status {StatusCode}).", DossierId, ex.StatusCode);
            // Only the first failure in a run of failures shows a toast; every failure is still
            // logged.
            if (!_lastStatsFailed)
                _toastService?.OpenWarningToast("Het laden van de statistieken is mislukt. Probeer het opnieuw.", "Laden mislukt");
            _lastStatsFailed = true;
        }
        finally
        {
            _statisticsLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Changes the passed objects in place and returns them in a new list. For example, Total 10
    /// with TotalAnonymized 3 and TotalProcessing 2 becomes 5, so the area series for Total shows
    /// only the remainder.
    /// </summary>
    private static List<DossierMetricViewModel> TransformMetrics(IEnumerable<DossierMetricViewModel> vms)
    {
        var transformedVms = new List<DossierMetricViewModel>();
        foreach (var vm in vms)
        {
            vm.Total = vm.Total - vm.TotalAnonymized - vm.TotalProcessing;
            transformedVms.Add(vm);
        }
        return transformedVms;
    }

    /// <summary>
    /// Cancels first so a pending WaitForNextTickAsync ends through OperationCanceledException,
    /// then disposes the timer and the token source, and finally clears the tooltips.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _statsCts?.Cancel();
        _statsTimer?.Dispose();
        _statsCts?.Dispose();
        await JSRuntime.InvokeVoidSafeAsync("cleanupTooltips");
        GC.SuppressFinalize(this);
    }
}
