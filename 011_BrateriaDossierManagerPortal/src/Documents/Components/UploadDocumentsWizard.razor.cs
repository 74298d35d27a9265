/*
 * A Blazor component that runs a three-step upload wizard: pick files, review and upload them in a
 * table, then finish. Each picked file is wrapped as an observable upload file and registered with
 * one shared observer built from this component's StateHasChanged. Uploading sends every file to
 * the document service for the dossier and the optional subset, ten at a time, and sets each file
 * to uploaded or error. A subset comes from the SubsetId parameter or from a dialog, and choosing
 * or clearing one rewrites the subsetId query string. GetSteps must run before the first render,
 * because BuildRenderTree passes Steps to the stepper.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.Common.Components.DroppableFileUpload;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaStepper;
using Brateria.DossierManager.Portal.Core.Documents.Services;
using Brateria.DossierManager.Portal.Core.Files.Upload;
using Brateria.DossierManager.Portal.Core.Subsets.Services;
using Brateria.DossierManager.Portal.Core.Subsets.ViewModels;
using Brateria.DossierManager.Portal.Subsets.Components;
using MouseEventArgs = Microsoft.AspNetCore.Components.Web.MouseEventArgs;

namespace Brateria.DossierManager.Portal.Documents.Components;

public class UploadDocumentsWizard : ComponentBase
{
    /// <summary>
    /// This one list instance is handed to the review table step. LoadFiles clears and refills it,
    /// so a new selection replaces the earlier batch instead of adding to it.
    /// </summary>
    private readonly List<IObservableUploadFile> _files = new();
    /// <summary>
    /// Set in OnInitializedAsync and registered on every file that LoadFiles wraps.
    /// </summary>
    private UploadFileObserver _observer = null!;
    [Parameter, EditorRequired] public int DossierId { get; set; }

    [Parameter] public Guid? SubsetId { get; set; }

    [Inject] protected IDocumentService DocumentService { get; set; } = null!;

    [Inject] public required IJSRuntime JSRuntime { get; set; }

    [Inject] public required NavigationManager NavigationManager { get; set; }

    public SubsetViewModel? Subset { get; set; }

    public bool ImportDone { get; set; }
    public bool ImportInProgress { get; set; }
    /// <summary>
    /// Filled by the reference capture in BuildRenderTree, so it is only usable after the first
    /// render.
    /// </summary>
    private UploadDocumentsToSubsetDialog _dialog { get; set; } = null!;
    /// <summary>
    /// Passed to the dialog as IsVisible. SelectSubset sets it to true, and submitting or closing
    /// the dialog sets it back to false.
    /// </summary>
    public bool? AddDocumentsToSubsetDialogOpen { get; set; } = false;

    [Inject] private ISubsetService _subsetService { get; set; } = null!;

    private List<EvviviaStep> Steps { get; set; } = null!;

    public EvviviaStepper EvviviaWizard { get; set; } = null!;

    /// <summary>
    /// Runs when files are dropped or picked in step one. It fills _files, resets ImportDone and
    /// moves the stepper to the review table.
    /// </summary>
    private void LoadFiles(InputFileChangeEventArgs e)
    {
        // Until the stepper reference has been captured, the selection is ignored and _files is
        // left untouched.
        if (EvviviaWizard is null)
            return;

        _files.Clear();

        // The file count is capped at 2000. InputFileChangeEventArgs.GetMultipleFiles throws if
        // the selection holds more than that.
        foreach (var file in e.GetMultipleFiles(2000))
        {
            var ufile = new ObservableUploadFile(file);
            ufile.RegisterObserver(_observer);
            _files.Add(ufile);
        }

        StateHasChanged();

        // The new batch has not been uploaded yet, so the table must not show the done state from
        // a previous upload.
        ImportDone = false;
        EvviviaWizard?.NextStep();
    }

    public void Refresh()
    {
        StateHasChanged();
    }

    protected override async Task OnInitializedAsync()
    {
        GetSteps();

        _observer = new UploadFileObserver(StateHasChanged);

        // Als SubsetId is meegegeven in de URL
        if (SubsetId.HasValue && _subsetService is not null)
        {
            // The subset is loaded here without touching the URL, because the id already came from
            // the URL.
            var subset = await _subsetService.GetSubsetById(SubsetId.Value);
            Subset = subset;
        }

        StateHasChanged();
    }

    public void GetSteps()
    {
        Steps =
        [
            new EvviviaStep
            {
                // Each step's content is its own render fragment, so the sequence numbers start
                // again at 0 in every step.
                Content = builder =>
                {
                    builder.OpenComponent(0,
                        typeof(DroppableFileUpload));
                    builder.AddAttribute(1, "OnFileSelectChange",
                        EventCallback.Factory.Create<InputFileChangeEventArgs>(this, e =>
                        {
                            LoadFiles(e);
                        }));
                    builder.CloseComponent();
                }
            },

            new EvviviaStep
            {
                Content = builder =>
                {
                    builder.OpenComponent(0,
                        typeof(UploadDocumentsTable));
                    // The list reference is passed, not a copy. The table shows the same file
                    // objects whose state ProcessFileAsync updates.
                    builder.AddAttribute(1,
                        "Files",
                        _files);
                    builder.AddAttribute(2, "DossierId", DossierId);
                    // Deleting a file only causes this component to re-render here.
                    builder.AddAttribute(3,
                        "OnDeleteCallback", EventCallback.Factory.Create<string>(this, () => { Refresh(); }));
                    builder.AddAttribute(4, "PreviousCallback",
                        EventCallback.Factory.Create<string>(this, () => { EvviviaWizard?.PreviousStep(); }));
                    builder.AddAttribute(5, "NextCallback",
                        EventCallback.Factory.Create<string>(this, () => { EvviviaWizard?.NextStep(); }));
                    // The upload task is returned, so the callback awaits the whole import.
                    builder.AddAttribute(6, "UploadCallback",
                        EventCallback.Factory.Create<string>(this, () => { return ImportFiles(); }));
                    // These values are read when the fragment renders. The table sees new values
                    // only after this component calls StateHasChanged.
                    builder.AddAttribute(7, "ImportInProgress", ImportInProgress);
                    builder.AddAttribute(8, "ImportDone", ImportDone);
                    builder.CloseComponent();
                }
            },

            new EvviviaStep
            {
                Content = builder =>
                {
                    builder.OpenComponent(0,
                        typeof(FinishUploadDocument));
                    builder.AddAttribute(1, "DossierId", DossierId);
                    builder.AddAttribute(2, "SubsetId", SubsetId);
                    builder.AddAttribute(3,
                        "ResetWizardCallback",
                        EventCallback.Factory.Create<string>(this, () => { ResetWizard(); }));
                    builder.CloseComponent();
                }
            }
        ];
    }

    /// <summary>
    /// This returns to the file-selection step. _files is kept until the next selection clears it.
    /// </summary>
    private void ResetWizard()
    {
        ImportDone = false;
        EvviviaWizard?.SetStep(0);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Runs once, after the first render, so the "refreshTooltips" JavaScript function can
            // find the rendered elements.
            await JSRuntime.InvokeVoidAsync("refreshTooltips");
        }
    }

    /// <summary>
    /// A value loads that subset and writes it into the URL. Null clears Subset and the query
    /// string. If a value is given but the service is null, neither branch runs and Subset stays as
    /// it was.
    /// </summary>
    public async Task SetSubsetId(Guid? subsetId)
    {
        SubsetId = subsetId;

        if (SubsetId.HasValue && _subsetService is not null)
        {
            var subset = await _subsetService.GetSubsetById(SubsetId.Value);
            Subset = subset;

            AddSubsetIdToUrl(SubsetId.Value);
        }
        else if (!SubsetId.HasValue)
        {
            Subset = null;
            RemoveSubsetIdFromUrl();
        }

        StateHasChanged();
    }

    public async Task SelectSubset()
    {
        // The dialog's subset list is reloaded before the dialog is shown. _dialog exists only
        // after the first render.
        await _dialog.RefreshSubsets();
        AddDocumentsToSubsetDialogOpen = true;
    }

    private void RemoveSubsetIdFromUrl()
    {
        var uri = new Uri(NavigationManager.Uri);
        // GetLeftPart(UriPartial.Path) drops the whole query string, so any other query parameters
        // are lost too.
        var basePath = uri.GetLeftPart(UriPartial.Path);
        NavigationManager.NavigateTo(basePath, false);
    }

    private void AddSubsetIdToUrl(Guid subsetId)
    {
        var uri = new Uri(NavigationManager.Uri);
        var basePath = uri.GetLeftPart(UriPartial.Path);
        // For example, /upload?x=1 becomes /upload?subsetId=<id>.
        var newUri = $"{basePath}?subsetId={subsetId}";
        // With forceLoad false this is client-side navigation, with no full page reload.
        NavigationManager.NavigateTo(newUri, false);
    }

    public async Task SubmitSelectSubset(Guid id)
    {
        // The subset is applied first, then the dialog is closed.
        await SetSubsetId(id);
        AddDocumentsToSubsetDialogOpen = false;
    }

    private void CloseSelectSubset()
    {
        AddDocumentsToSubsetDialogOpen = false;
    }

    /// <summary>
    /// Uploaden van de files
    /// </summary>
    /// <returns>Een task</returns>
    private async Task ImportFiles()
    {
        ImportInProgress = true;
        // This first await lets Blazor render the event handler's state, so the table shows the
        // upload in progress before any file is sent.
        await Task.Delay(1);

        int maxConcurrency = 10; // Max aantal gelijktijdige uploads
        // Each loop pass waits for a free slot before it starts a file, and ProcessFileAsync frees
        // the slot. With 25 files, 10 start at once and the 11th waits until one of them finishes.
        var semaphore = new SemaphoreSlim(maxConcurrency);
        var tasks = new List<Task>();

        foreach (var file in _files)
        {
            await semaphore.WaitAsync();
            var task = ProcessFileAsync(file, semaphore);
            tasks.Add(task);
        }

        // ProcessFileAsync catches every exception, so a failed file does not make WhenAll throw.
        // With no files, WhenAll finishes at once and ImportDone still becomes true.
        await Task.WhenAll(tasks);

        ImportInProgress = false;
        ImportDone = true;
        StateHasChanged();
    }

    private async Task ProcessFileAsync(IObservableUploadFile file, SemaphoreSlim semaphore)
    {
        try
        {
            // Uses SubsetId as it is when this file starts, so changing the subset mid-import
            // affects only files that have not started yet.
            await DocumentService.CreateDocument(DossierId, file, SubsetId);
            file.SetState(UploadFileStates.Uploaded, "Upload finished");
        }
        catch (Exception ex)
        {
            // The failure is stored on the file itself, so the other uploads keep running.
            file.SetState(UploadFileStates.Error, "Error: " + ex.Message);
        }
        finally
        {
            // Releasing in finally frees the slot even when the upload fails. Without it, the
            // import would stall after ten failures.
            semaphore.Release();
        }
    }

    /// <summary>
    /// Renders the stepper, then a subset banner, then the subset dialog, which is always in the
    /// tree and shown or hidden through IsVisible.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EvviviaStepper>(0);
        builder.AddComponentParameter(1, "Steps", Steps);
        // EvviviaWizard stays null until this capture runs after the first render, which is why
        // callers check it for null.
        builder.AddComponentReferenceCapture(2, component => { EvviviaWizard = (EvviviaStepper)component; });
        builder.CloseComponent();

        // Before the import is done, the banner lets the user clear the subset or pick one.
        // Afterwards it only shows the chosen subset's name, and nothing if there is none.
        if (!ImportDone)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "evvivia-centered");
            if (Subset is not null)
            {
                builder.OpenElement(5, "span");
                builder.AddAttribute(6, "class", "evvivia-btn-padding");
                builder.OpenElement(7, "i");
                builder.AddAttribute(8, "class", "bi-x-circle text-danger me-2");
                builder.AddAttribute(9, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, async () => { await SetSubsetId(null); }));
                builder.CloseElement();
                builder.AddMarkupContent(10, " ");
                builder.OpenElement(11, "span");
                builder.AddContent(12, "Direct toevoegen aan ");
                builder.OpenElement(13, "strong");
                builder.AddContent(14, "'");
                builder.AddContent(15, Subset?.SubsetName);
                builder.AddContent(16, "'");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(17, "span");
                builder.AddAttribute(18, "class", "btn pointer btn-link");
                builder.AddAttribute(19, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, SelectSubset));
                builder.AddMarkupContent(20, "<i class=\"bi-folder-fill fs-6 me-2\"></i> Direct toevoegen aan Subset");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "evvivia-centered");
            if (Subset is not null)
            {
                builder.OpenElement(23, "span");
                builder.AddAttribute(24, "class", "evvivia-btn-padding");
                builder.OpenElement(25, "span");
                builder.AddContent(26, "Direct toevoegen aan ");
                builder.OpenElement(27, "strong");
                builder.AddContent(28, "'");
                builder.AddContent(29, Subset?.SubsetName);
                builder.AddContent(30, "'");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenComponent<UploadDocumentsToSubsetDialog>(31);
        builder.AddComponentParameter(32, "IsVisible", AddDocumentsToSubsetDialogOpen);
        builder.AddComponentParameter(33, "DossierId", DossierId);
        builder.AddComponentParameter(34, "CloseCallBack", EventCallback.Factory.Create(this, CloseSelectSubset));
        // A submit from the dialog goes through SubmitSelectSubset, which also updates the URL.
        builder.AddComponentParameter(35, "OnSubmitCallBack", EventCallback.Factory.Create<Guid>(this, SubmitSelectSubset));
        builder.AddComponentReferenceCapture(36, component => { _dialog = (UploadDocumentsToSubsetDialog)component; });
        builder.CloseComponent();
    }
}
