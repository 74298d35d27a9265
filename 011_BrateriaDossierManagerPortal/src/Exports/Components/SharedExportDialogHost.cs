/*
 * A Blazor dialog for exporting a dossier, or a selection of its documents, built around a single
 * view state in _state. OpenAsync loads data through the coordinator, sets default options and
 * shows the dialog. Submitting takes one of two paths: a direct workflow export, or a tracked
 * export whose status is polled every two seconds until it finishes. Download handlers pass the
 * ready URLs to browser script functions. Opening, submitting, closing and disposing all stop any
 * running poll through CancelPolling, which clears the shared token source.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Common.Toast;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.Organisms.ExportDialogContent;
using Brateria.DossierManager.Portal.ComponentLibrary.Exports;
using Brateria.DossierManager.Portal.Exports.Services;

namespace Brateria.DossierManager.Portal.Exports.Components;

public class SharedExportDialogHost : ComponentBase, IDisposable
{
    /// <summary>
    /// Null after Reset and before the first open; passed as is to the dialog's IsVisible
    /// parameter.
    /// </summary>
    private bool? _isVisible;
    /// <summary>
    /// Stays null until OpenAsync runs, so SubmitAsync does nothing if no dialog has been opened.
    /// </summary>
    private int? _dossierId;
    /// <summary>
    /// Exists only while a tracked export is being polled; a new source is created each time
    /// polling starts.
    /// </summary>
    private CancellationTokenSource? _pollingCancellationTokenSource;
    private bool _disposed;
    private IReadOnlyCollection<Guid> _selectedDocumentIds = [];
    private ExportOptionsModel _options = new ExportOptionsModel();
    private ExportDialogViewState _state = new ExportDialogViewState();

    [Inject]
    private ExportDialogCoordinator Coordinator { get; set; } = default!;

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    [Inject]
    private ToastService ToastService { get; set; } = default!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    [Parameter]
    [EditorRequired]
    public string Title { get; set; } = string.Empty;

    [Parameter]
    [EditorRequired]
    public ExportDialogMode Mode { get; set; }

    [Parameter]
    public EventCallback OnClosed { get; set; }

    private string IdPrefix => Mode == ExportDialogMode.Dossier ? "dossier_export" : "selection_export";

    /// <summary>
    /// The confirm button works only in the Options or Error states. This blocks a second submit
    /// while an export is preparing, tracked or done, but still allows a retry after an error.
    /// </summary>
    private bool CanSubmit => _state.Kind is ExportDialogStateKind.Options or ExportDialogStateKind.Error;

    public async Task OpenAsync(int dossierId, IEnumerable<Guid>? selectedDocumentIds = null)
    {
        // The load runs before any field is set. If it throws, the fields from the previous open
        // are left unchanged.
        var dialogLoadResult = await Coordinator.LoadAsync(dossierId);
        _dossierId = dossierId;
        _isVisible = true;
        // The ids are copied into an array, and their count feeds the default options; for
        // example, 3 ids give a count of 3.
        _selectedDocumentIds = selectedDocumentIds?.ToArray() ?? [];
        _options = Coordinator.CreateDefaultOptions(Mode, dialogLoadResult, _selectedDocumentIds.Count);
        _state = Coordinator.CreateIdleState();
        // Stops a poll left over from an earlier open, so it no longer overwrites the new idle
        // state.
        CancelPolling();
        await InvokeAsync(StateHasChanged);
    }

    private Task HandleOptionsChangedAsync(ExportOptionsModel options)
    {
        _options = options;
        return InvokeAsync(StateHasChanged);
    }

    private Task RetryAsync()
    {
        return SubmitAsync();
    }

    private async Task SubmitAsync()
    {
        if (_dossierId is null)
        {
            return;
        }

        // On a retry, this stops the previous export's poll before a new export starts.
        CancelPolling();
        _state = Coordinator.CreatePreparingState();
        await InvokeAsync(StateHasChanged);

        try
        {
            // The user's choice and the option's availability must both be true to take the
            // workflow path.
            if (_options.ExportToWorkflow && _options.CanExportToWorkflow)
            {
                await Coordinator.ExportToWorkflowAsync(_dossierId.Value, _options, _selectedDocumentIds);

                _state = Coordinator.CreateWorkflowCompletedState();
                // Returning inside the try still runs the finally block, which renders the
                // completed state.
                return;
            }

            var request = await Coordinator.BuildTrackedRequestAsync(_dossierId.Value, _options, _selectedDocumentIds);

            var startResponse = await Coordinator.RequestTrackedExportAsync(request);

            _state = Coordinator.CreateTrackedState(startResponse.Status);
            await InvokeAsync(StateHasChanged);

            // Polling is awaited, so this method stays pending until the loop ends. An
            // OperationCanceledException is swallowed, leaving the last state that was set.
            await PollTrackedExportAsync(startResponse.ExportId);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Core.Exceptions.DownstreamApiException ex)
        {
            // A 401 or 403 maps to the AuthExpired kind and any other status to DownstreamApi. The
            // message uses the problem detail when there is one.
            _state = Coordinator.CreateErrorState(
                ex.StatusCode is System.Net.HttpStatusCode.Unauthorized or System.Net.HttpStatusCode.Forbidden
                    ? "AuthExpired"
                    : "DownstreamApi",
                ex.ProblemDetails?.Detail ?? ex.Message);
        }
        catch (Exception ex)
        {
            _state = Coordinator.CreateErrorState("Unexpected", ex.Message);
        }
        finally
        {
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Waits before each status request, so the first check comes two seconds after the start
    /// response. The loop stops on cancellation, on a null status, or on Completed or
    /// PartiallyCompleted; any other status keeps it polling.
    /// </summary>
    private async Task PollTrackedExportAsync(Guid exportId)
    {
        // Kept in a field so that CancelPolling, from another handler or from Dispose, can end the
        // delay and break the loop.
        _pollingCancellationTokenSource = new CancellationTokenSource();
        var cancellationToken = _pollingCancellationTokenSource.Token;

        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(2), cancellationToken);
            }
            catch (OperationCanceledException)
            {
                break;
            }

            var status = await Coordinator.GetTrackedExportStatusAsync(exportId);

            if (status is null)
            {
                // No render here; the finally block in SubmitAsync renders this error state.
                _state = Coordinator.CreateErrorState("TrackedExportFailed");
                return;
            }

            _state = Coordinator.CreateTrackedState(status);
            await InvokeAsync(StateHasChanged);

            if (status.Status is Core.Exports.ViewModels.TrackedDossierExportStatusViewModel.Completed or Core.Exports.ViewModels.TrackedDossierExportStatusViewModel.PartiallyCompleted)
            {
                break;
            }
        }
    }

    private async Task DownloadAsync()
    {
        // Without a URL there is nothing to download, and the state is left unchanged.
        if (string.IsNullOrWhiteSpace(_state.DownloadUrl))
        {
            return;
        }

        await JSRuntime.InvokeVoidAsync("startBrowserDownload", _state.DownloadUrl);
        // The coordinator builds the new state from the current one.
        _state = Coordinator.CreateDownloadStartedState(_state);
        await InvokeAsync(StateHasChanged);
    }

    private async Task DownloadAllPartsAsync()
    {
        if (_state.PartDownloadUrls.Count == 0)
        {
            return;
        }

        // Only the URLs reach the script, as one array.
        var urls = _state.PartDownloadUrls.Select(part => part.Url).ToArray();
        await JSRuntime.InvokeVoidAsync("startMultipleBrowserDownloads", urls);
        _state = Coordinator.CreateDownloadStartedState(_state);
        await InvokeAsync(StateHasChanged);
    }

    private async Task HandleCloseAsync()
    {
        // Polling is stopped before Reset clears the fields it would write to.
        CancelPolling();
        Reset();

        // The parent is told only after the dialog is reset.
        await OnClosed.InvokeAsync();
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Guards against a repeat call, so cancellation happens at most once.
        if (_disposed)
        {
            return;
        }

        if (disposing)
        {
            CancelPolling();
        }

        _disposed = true;
    }

    private void Reset()
    {
        _isVisible = null;
        _dossierId = null;
        _selectedDocumentIds = [];
        _options = new ExportOptionsModel();
        // Restores the same values a new instance starts with, except that _isVisible goes back to
        // null.
        _state = Coordinator.CreateIdleState();
    }

    private void CancelPolling()
    {
        // Cancel and then dispose. Setting the field to null makes later calls do nothing.
        _pollingCancellationTokenSource?.Cancel();
        _pollingCancellationTokenSource?.Dispose();
        _pollingCancellationTokenSource = null;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The tree is built by hand with fixed sequence numbers, so render diffing matches the
        // same frames each time.
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", Title);
        builder.AddComponentParameter(2, "DialogConfirmButtonText", "Exporteer");
        builder.AddComponentParameter(3, "ConfirmIconText", "box-arrow-down");
        builder.AddComponentParameter(4, "OnSubmitCallBack", EventCallback.Factory.Create(this, SubmitAsync));
        builder.AddComponentParameter(5, "CloseCallBack", EventCallback.Factory.Create(this, HandleCloseAsync));
        builder.AddComponentParameter(6, "IsVisible", _isVisible);
        // The confirm button is disabled whenever CanSubmit is false.
        builder.AddComponentParameter(7, "IsConfirmButtonDisabled", (bool?)!CanSubmit);
        // The fragment is run again on every render, so the content always gets the current
        // _options and _state.
        builder.AddAttribute(8, "BodyTemplate", (RenderFragment)(bodyBuilder =>
        {
            bodyBuilder.OpenComponent<ExportDialogContent>(9);
            bodyBuilder.AddComponentParameter(10, "Mode", Mode);
            bodyBuilder.AddComponentParameter(11, "Options", _options);
            bodyBuilder.AddComponentParameter(12, "State", _state);
            bodyBuilder.AddComponentParameter(13, "OnOptionsChanged", EventCallback.Factory.Create<ExportOptionsModel>(this, HandleOptionsChangedAsync));
            bodyBuilder.AddComponentParameter(14, "OnRetry", EventCallback.Factory.Create(this, RetryAsync));
            bodyBuilder.AddComponentParameter(15, "OnDownload", EventCallback.Factory.Create(this, DownloadAsync));
            bodyBuilder.AddComponentParameter(16, "OnDownloadAllParts", EventCallback.Factory.Create(this, DownloadAllPartsAsync));
            // The content's own close action uses the same handler as the dialog's close callback.
            bodyBuilder.AddComponentParameter(17, "OnClose", EventCallback.Factory.Create(this, HandleCloseAsync));
            bodyBuilder.AddComponentParameter(18, "IdPrefix", IdPrefix);
            bodyBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
