/*
 * Lists dossiers for selection alongside throughput report options, and loads more items as the
 * user scrolls. Selection and options are not kept locally: each toggle builds a new id set or
 * changes Options and reports it through the matching callback, so the parent must pass the
 * updated values back in. After each render, while HasMoreItems is true, a JavaScript observer is
 * attached to a sentinel element with a .NET reference whose LoadMoreThroughputDossiers the script
 * can call. The observer is detached once no more items remain and on disposal. Dates and metric
 * values are formatted with the nl-NL culture.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.Atoms.SwitchField;
using Brateria.DossierManager.Portal.ComponentLibrary.Dossiers;
using System.Globalization;

namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.Organisms.DossierThroughputSelectionContent;

public partial class DossierThroughputSelectionContent : ComponentBase, IAsyncDisposable
{
    private static readonly CultureInfo _dutchCulture = CultureInfo.GetCultureInfo("nl-NL");
    private ElementReference _loadMoreSentinel;
    private DotNetObjectReference<DossierThroughputSelectionContent>? _dotNetReference;
    private bool _isObserverInitialized;
    /// <summary>
    /// Holds Items.Count from the last attach; -1 means no observer is attached, so the first check
    /// after a reset always re-attaches.
    /// </summary>
    private int _observedItemsCount = -1;

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    [Parameter]
    public IReadOnlyList<DossierThroughputSelectionItem> Items { get; set; } = Array.Empty<DossierThroughputSelectionItem>();

    [Parameter]
    public IReadOnlyCollection<int> SelectedDossierIds { get; set; } = Array.Empty<int>();

    [Parameter]
    public EventCallback<IReadOnlyCollection<int>> SelectedDossierIdsChanged { get; set; }

    [Parameter]
    public DossierManagementInformationOptions Options { get; set; } = new();

    [Parameter]
    public EventCallback<DossierManagementInformationOptions> OptionsChanged { get; set; }

    [Parameter]
    public bool IsLoading { get; set; }

    [Parameter]
    public string? ErrorMessage { get; set; }

    [Parameter]
    public string? WarningMessage { get; set; }

    [Parameter]
    public string? NoticeMessage { get; set; }

    [Parameter]
    public int TotalAvailable { get; set; }

    [Parameter]
    public bool HasMoreItems { get; set; }

    [Parameter]
    public bool IsLoadingMore { get; set; }

    [Parameter]
    public EventCallback OnLoadMoreRequested { get; set; }

    private string SelectionCountText => SelectedDossierIds.Count == 1
        ? "1 dossier geselecteerd"
        : $"{SelectedDossierIds.Count} dossiers geselecteerd";

    /// <summary>
    /// A TotalAvailable of zero or less drops the total, giving "20 dossiers geladen" instead of
    /// "20 van 150 dossiers geladen".
    /// </summary>
    private string LoadedCountText => TotalAvailable > 0
        ? $"{Items.Count} van {TotalAvailable} dossiers geladen"
        : $"{Items.Count} dossiers geladen";

    private bool IsSelected(int dossierId)
    {
        return SelectedDossierIds.Contains(dossierId);
    }

    private bool AreAllItemsSelected
    {
        get
        {
            // An empty list never counts as fully selected, so toggle-all on it takes the union
            // branch and adds nothing.
            return Items.Count > 0 && Items.All(item => SelectedDossierIds.Contains(item.DossierId));
        }
    }

    private async Task ToggleSelectionAsync(int dossierId)
    {
        // Works on a copy so the parameter collection is never modified; a failed Remove means the
        // id was absent, so it is added, flipping its membership.
        var nextSelection = SelectedDossierIds.ToHashSet();

        if (!nextSelection.Remove(dossierId))
        {
            nextSelection.Add(dossierId);
        }

        await SelectedDossierIdsChanged.InvokeAsync(nextSelection.ToArray());
    }

    private async Task ToggleAllSelectionAsync()
    {
        // Only loaded items are affected and ids selected outside Items survive either branch:
        // selected {1,9} with items {1,2} becomes {1,2,9}, then toggling again gives {9}.
        var allDossierIds = Items.Select(item => item.DossierId).ToHashSet();
        var nextSelection = SelectedDossierIds.ToHashSet();

        if (AreAllItemsSelected)
        {
            nextSelection.ExceptWith(allDossierIds);
        }
        else
        {
            nextSelection.UnionWith(allDossierIds);
        }

        await SelectedDossierIdsChanged.InvokeAsync(nextSelection.ToArray());
    }

    private async Task HandleIncludeThroughputChangedAsync(bool value)
    {
        // Options is changed in place and the same instance is passed to the callback.
        Options.IncludeThroughput = value;
        await OptionsChanged.InvokeAsync(Options);
    }

    private async Task HandleIncludePageCountsChangedAsync(bool value)
    {
        Options.IncludePageCounts = value;
        await OptionsChanged.InvokeAsync(Options);
    }

    private async Task HandleIncludeDocumentCountsChangedAsync(bool value)
    {
        Options.IncludeDocumentCounts = value;
        await OptionsChanged.InvokeAsync(Options);
    }

    private async Task HandleIncludeInvolvedUsersChangedAsync(bool value)
    {
        Options.IncludeInvolvedUsers = value;
        await OptionsChanged.InvokeAsync(Options);
    }

    private static string BuildCheckboxId(int dossierId)
    {
        return $"throughput-dossier-{dossierId}";
    }

    private static string FormatCreationDate(DateTime? value)
    {
        return value.HasValue ? value.Value.ToString("d MMM yyyy", _dutchCulture) : "-";
    }

    private static string FormatDateTime(DateTime value)
    {
        return value.ToString("d MMM yyyy HH:mm", _dutchCulture);
    }

    private static string FormatNullableDateTime(DateTime? value)
    {
        return value.HasValue ? FormatDateTime(value.Value) : "Nog niet afgesloten";
    }

    private static string FormatDurationSeconds(long? durationSeconds)
    {
        if (!durationSeconds.HasValue)
        {
            return "Nog niet afgesloten";
        }

        // Without this early return the join would give an empty string, because leftover seconds
        // are never shown. For 90061 seconds the parts are 1 day, 1 hour, 1 minute and 1 second,
        // producing "1 dag 1 uur 1 minuut". Any value of 60 or more has at least one nonzero part.
        if (durationSeconds.Value < 60)
        {
            return "minder dan 1 minuut";
        }

        var durationParts = new List<string>();
        var duration = TimeSpan.FromSeconds(durationSeconds.Value);

        if (duration.Days > 0)
        {
            durationParts.Add(duration.Days == 1 ? "1 dag" : $"{duration.Days:N0} dagen");
        }

        if (duration.Hours > 0)
        {
            durationParts.Add(duration.Hours == 1 ? "1 uur" : $"{duration.Hours:N0} uur");
        }

        if (duration.Minutes > 0)
        {
            durationParts.Add(duration.Minutes == 1 ? "1 minuut" : $"{duration.Minutes:N0} minuten");
        }

        return string.Join(" ", durationParts);
    }

    private static string FormatComment(string? comment)
    {
        return string.IsNullOrWhiteSpace(comment) ? "-" : comment;
    }

    private static string FormatMetricValue(int? value)
    {
        return value.HasValue ? value.Value.ToString("N0", _dutchCulture) : "Niet beschikbaar";
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (HasMoreItems)
        {
            // Re-attaches when nothing is attached yet or when the item count changed since the
            // last attach, so every new batch of items leads to a fresh observe call on the
            // sentinel.
            if (!_isObserverInitialized || _observedItemsCount != Items.Count)
            {
                // Created once and reused for every re-observe; it is disposed only in
                // DisposeAsync.
                _dotNetReference ??= DotNetObjectReference.Create(this);

                // Detaches the previous observer first so the sentinel is not observed twice; this
                // does nothing when none is attached.
                await DisconnectObserverAsync();
                await JSRuntime.InvokeVoidAsync(
                    "dossierThroughputSelection.observe",
                    _loadMoreSentinel,
                    _dotNetReference);

                _isObserverInitialized = true;
                _observedItemsCount = Items.Count;
            }
        }
        else if (_isObserverInitialized)
        {
            await DisconnectObserverAsync();
        }
    }

    [JSInvokable]
    public async Task LoadMoreThroughputDossiers()
    {
        // Ignores callbacks while a load is running, when nothing more is available or when no
        // handler is bound, so repeated observer triggers do not start duplicate loads.
        if (!HasMoreItems || IsLoadingMore || !OnLoadMoreRequested.HasDelegate)
        {
            return;
        }

        await OnLoadMoreRequested.InvokeAsync();
    }

    public async ValueTask DisposeAsync()
    {
        // Detaches the observer before disposing the reference it was given.
        await DisconnectObserverAsync();
        _dotNetReference?.Dispose();
        GC.SuppressFinalize(this);
    }

    private async Task DisconnectObserverAsync()
    {
        if (!_isObserverInitialized)
        {
            return;
        }

        await JSRuntime.InvokeVoidAsync(
            "dossierThroughputSelection.disconnect",
            _loadMoreSentinel);

        // Reset so that the next render with HasMoreItems attaches again.
        _isObserverInitialized = false;
        _observedItemsCount = -1;
    }
}
