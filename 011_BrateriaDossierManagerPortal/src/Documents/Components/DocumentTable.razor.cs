/*
 * Renders one page of a dossier's documents and keeps the user's selection, cut-and-paste preview
 * and tooltips in step with it. The parent owns loading and paging: it pushes rows in through
 * LoadDocuments and gets refresh, page and page-size requests back through the callback
 * parameters. The action bar gets its state and handlers through ActionBarParameters. A 30-second
 * timer loop, started in OnInitializedAsync and stopped by cancelling _cts, asks the parent to
 * reload the rows. It skips ticks while refresh is paused or anything is selected.
 * _selectedDocuments and _allDocumentsSelected are shared by loading, selection and export.
 */
using System.Collections.ObjectModel;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Common.Components.Loader;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;
using Brateria.DossierManager.Portal.Core.Dossiers.Services;
using Brateria.DossierManager.Portal.Core.Documents.Services;
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;
using Brateria.DossierManager.Portal.Core.Settings.Services;
using Brateria.DossierManager.Portal.Core.Subsets.Services;
using Brateria.DossierManager.Portal.Documents.Components;
using Brateria.DossierManager.Portal.Documents.Helpers;
using Brateria.DossierManager.Portal.Exports.Components;
using System.Collections.Generic;
using Telerik.Blazor.Components;
using Brateria.DossierManager.Portal.Core.Anonymize.Services;
using Telerik.Blazor;

namespace Brateria.DossierManager.Portal.Documents.Components;

public partial class DocumentTable<TActionBar>: ComponentBase, IDisposable where TActionBar : DocumentTableActionBarBase
{
    #region properties
    [Parameter] [EditorRequired] public int DossierId { get; set; }
    [Parameter] public bool ShowHierarchy { get; set; }
    [Parameter] public Guid? SubsetId { get; set; }
    [Parameter] public required string OrderByFieldName { get; set; }
    [Parameter] public required bool OrderAscending { get; set; } = true;

    [Inject] private SortingService _sortingService { get; set; }
    [Inject] protected IDocumentService DocumentService { get; set; }
    [Inject] protected ISubsetService SubsetService { get; set; }

    
    /// <summary>
    /// Zero-based index of the last page. For example, 25 documents with PageSize 10 gives 24 / 10
    /// = 2 (pages 0 to 2), and 0 documents gives 0.
    /// </summary>
    public int TotalPages => Math.Max(TotalDocuments - 1,0) / PageSize;

    [Parameter] public SearchParameters SearchParameters { get; set; }
    [CascadingParameter] private Task<AuthenticationState> AuthenticationStateTask { get; set; }
    [Inject] private SessionStorageService SessionStorageService { get; set; }

    [Parameter] public int TotalDocuments { get; set; }
    [Parameter] public int PageSize { get; set; }
    public int PageOffset { get; set; }
    [Parameter] public int PageNumber { get; set; }
    [Parameter] public bool CutMode { get; set; }
    [Parameter] public bool Similars { get; set; }
    [Parameter] public bool IsCommentPage { get; set; }
    [Parameter] [EditorRequired] public bool IsLoading { get; set; }
    [Parameter] [EditorRequired] public EventCallback ChangeSortOrderCallback { get; set; }
    [Parameter] [EditorRequired] public EventCallback RefreshDocumentsCallBack { get; set; }
    [Parameter] [EditorRequired] public EventCallback<string> ChangePageCallBack { get; set; }
    [Parameter] [EditorRequired] public EventCallback<int> ChangePageSizeCallBack { get; set; }

    private bool? _showConfirmHardDeleteDocumentsDialog;
    private ConfirmHardDeleteDocumentsDialog _confirmHardDeleteDocumentsDialog;
    private bool? _showConfirmDeleteDocumentsDialog;
    private ConfirmDeleteDocumentsDialog _confirmDeleteDocumentsDialog;
    private bool? _showEditFileNameDialog;
    private EditFileNameDialog _editFileNameDialog;
    private DocumentActivitiesDialog _documentActivitiesDialog;
    private DocumentStructureDialog _documentStructureDialog;
    private SelectionExportDialogHost? _selectionExportDialogHost;
    private bool? _showDocumentActivitiesDialog;
    private bool? _showDocumentStructureDialog;
    /// <summary>
    /// When true, the selection is inverted: LoadDocuments marks a row selected only if it is not
    /// in _selectedDocuments, so that list then holds the rows the user unchecked.
    /// </summary>
    private bool _allDocumentsSelected;
    private bool _pageDocumentsSelected;
    /// <summary>
    /// Handed to the action bar as NewOrderIndex. LoadDocuments sets it after a cut merge.
    /// </summary>
    private int _newOrderIndex = 0;
    [Inject] protected IAnonymizeService AnonymizeService { get; set; }
    private bool _isPrivileged;
    [Inject] protected IJSRuntime JSRuntime { get; set; }
    [Inject] private DialogService _dialogService { get; set; }
    [Inject] protected NavigationManager NavigationManager { get; set; }
    [Inject] private ILogger<SubsetDocumentsTableActionBar> Logger { get; set; }

    private RenviRo _toast { get; set; }
    private DocumentListItemViewModel? _lastDocumentSelected { get; set; }
    private bool _isShiftPressed { get; set; }
    private bool _showDocument { get; set; }
    private byte[] _pdfData { get; set; }
    /// <summary>
    /// LoadDocuments clears this flag when any loaded row is unselected, then copies it into
    /// _pageDocumentsSelected.
    /// </summary>
    public bool pageDocumentsSelected { get; set; }
    
    [Inject] private LoaderService _loaderService { get; set; }
    private int _uploadProgress { get; set; }
    private bool _isProcessing { get; set; }
    private int _totalProcessingDocs { get; set; }
    
    private bool _mergeOnNextLoad;
    /// <summary>
    /// Where the next cut merge puts the cut rows: -1 appends them, 0 puts them first, and any
    /// other value is clamped to the page. It must be set whenever _mergeOnNextLoad is true, or
    /// LoadDocuments throws.
    /// </summary>
    private int? _mergeInsertIndex;

    private IReadOnlyCollection<DocumentListItemViewModel> _cutDocuments = Array.Empty<DocumentListItemViewModel>();

    private List<DocumentListItemViewModel> _documents = new();
    private List<DocumentListItemViewModel> _selectedDocuments { get; set; } = new();
    #endregion

    private bool _isDisposed = false;
    private PeriodicTimer? _refreshTimer;
    private CancellationTokenSource _cts;
    private Func<Task>? _refreshDossierHandler;
    private DotNetObjectReference<DocumentTable<TActionBar>>? _dotNetRef;
    /// <summary>
    /// _pauseRefresh is toggled from JavaScript and _isManuallyPaused from the action bar. Either
    /// one stops the timer loop from reloading.
    /// </summary>
    private bool _pauseRefresh;
    private bool _isManuallyPaused = false;
    [Inject] private IJSRuntime JS { get; set; }
    /// <summary>
    /// Callable from JavaScript through _dotNetRef, which LoadDocuments passes to
    /// setupDropdownListeners.
    /// </summary>
    [JSInvokable] public void PauseRefresh() => _pauseRefresh = true;
    [JSInvokable] public void ResumeRefresh() => _pauseRefresh = false;

    private bool _elasticEnabled;
    [Inject] private IConfiguration Configuration { get; set; }

    /// <summary>
    /// Built once in the constructor, so every rebuild of ActionBarParameters hands the action bar
    /// the same delegate instances.
    /// </summary>
    private readonly Func<Task> _refreshDocumentsFunction;
    private readonly Func<Task<IReadOnlyCollection<DocumentListItemViewModel>>> _getSelectedDocumentsFunction;

    public DocumentTable()
    {
        _getSelectedDocumentsFunction = GetSelectedDocuments;
        _refreshDocumentsFunction = () => RefreshDocuments();
        _toast = new RenviRo();
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        _cts = new CancellationTokenSource();
        _refreshTimer = new PeriodicTimer(TimeSpan.FromSeconds(30));
        // Runs without being awaited so initialization is not blocked. The loop ends only through
        // cancellation of _cts or an end of the timer.
        _ = AutoRefreshLoop(_cts.Token);
        _elasticEnabled = Configuration.GetValue<bool>("EnableElastic");
    }

    private static string GetIcon(string fileExtension)
    {
        return DocumentIconHelper.GetIcon(fileExtension);
    }

    private async Task AutoRefreshLoop(CancellationToken token)
    {
        try
        {
            // WaitForNextTickAsync returns false once the timer is disposed, which ends the loop.
            // Cancelling the token throws OperationCanceledException instead, which the catch
            // below absorbs.
            while (await _refreshTimer!.WaitForNextTickAsync(token))
            {
                // With any row selected the reload is skipped, so a refresh cannot disturb a
                // selection in progress.
                if (!_pauseRefresh && !_isManuallyPaused && _selectedDocuments.Count == 0)
                {
                    await JSRuntime!.InvokeVoidAsync("cleanupTooltips");
                    // preserveSelection keeps _allDocumentsSelected, the selection list and
                    // PageOffset as they are.
                    await RefreshDocuments(preserveSelection: true);
                    // The timer continuation runs outside the renderer's context, so the re-render
                    // is marshalled through InvokeAsync.
                    await InvokeAsync(StateHasChanged);
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (JSDisconnectedException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The handler is kept in a field so the same delegate instance can be found again when
            // it is unsubscribed.
            _refreshDossierHandler = () => RefreshDocuments();
            _dialogService.RefreshDossierAsync += _refreshDossierHandler;
            
            _dotNetRef = DotNetObjectReference.Create(this);
            var authState = await AuthenticationStateTask;
            var user = authState.User;
            // A user is privileged when holding either of the two roles.
            _isPrivileged = user.IsInRole("IsGlobalAdmin") || user.IsInRole("IsIdpTenantAdmin");
        }

        // Tooltips are rebuilt after each render that has rows, because rendering may have
        // replaced the row elements.
        if (_documents.Count > 0)
        {
            await JSRuntime.InvokeVoidAsync("initOverflowTooltips", ".table-wrapper .word-cut");
            await JSRuntime.InvokeVoidAsync("refreshTooltips");
        }
    }

    /// <summary>
    /// Replaces the page's rows, merges any pending cut rows into them, then copies the selection
    /// state onto each row's IsSelected.
    /// </summary>
    public async void LoadDocuments(List<DocumentListItemViewModel> documents)
    {
        _documents = documents;

       if (CutMode && _mergeOnNextLoad && _cutDocuments.Count > 0)
        {
            // For example, on a 10-row page with index 3 the cut rows go in before the fourth row.
            // With index 50 the value is clamped to 10, which appends them.
            int insertAt = _mergeInsertIndex switch
            {
                null => throw new InvalidOperationException("Merge insert index is not set."),
                -1 => _documents.Count,
                0 => 0,
                var i => Math.Clamp(i.Value, 0, _documents.Count)
            };

            foreach (var cut in _cutDocuments)
            {
                // A cut row that is already on this page is removed first, so it moves rather than
                // appearing twice.
                int currentIndex = _documents.FindIndex(d => d.DocumentId == cut.DocumentId);
                if (currentIndex >= 0) 
                    _documents.RemoveAt(currentIndex);
                
                // The removal can shrink the list below insertAt, so the position is clamped again
                // before each insert. Incrementing afterwards keeps the cut rows in their original
                // order. For example, inserting A and B at 3, where A sat at 7, gives A at 3 and B
                // at 4.
                insertAt = Math.Min(insertAt, _documents.Count);
                _documents.Insert(insertAt, cut);
                insertAt++;
            }
            
            if (_mergeInsertIndex == -1)
            {
                RebasePreviewNumbersForLastPage();
            }
            
            var cutDocumentIds = new HashSet<Guid>(_cutDocuments.Select(c => c.DocumentId));
            FixHierarchyLevelsForPreview(cutDocumentIds);

            // Top placement gives 0. Every other placement gives TotalDocuments minus the cut
            // count, floored at 0, so 50 documents with 3 cut gives 47.
            _newOrderIndex = (_mergeInsertIndex == 0) ? 0 : Math.Max(0, TotalDocuments - _cutDocuments.Count);
            // Both are cleared so the merge happens on only one load.
            _mergeOnNextLoad = false;
            _mergeInsertIndex = null;
        }

        foreach (var doc in _documents)
        {
            var isSelected = _selectedDocuments.Any(d => d.DocumentId == doc.DocumentId);

            // With all selected and an empty selection list, every row shows as checked. With a
            // normal selection, only the listed rows do.
            doc.IsSelected = _allDocumentsSelected ? !isSelected : isSelected;

            if (!doc.IsSelected)
                pageDocumentsSelected = false;
        }

        _pageDocumentsSelected = pageDocumentsSelected;
        
        await InvokeAsync(StateHasChanged);
        
        // Skipped after disposal and before the first render, since the object reference exists
        // only from then on.
        if(!_isDisposed && _dotNetRef is not null)
            await JSRuntime.InvokeVoidAsync("setupDropdownListeners", _dotNetRef);
    }

    /// <summary>
    /// Within the preview, a cut row whose parent is not also cut is lifted to level 0. Its cut
    /// descendants are shifted by the same amount, never below 0. For example, a cut root at level
    /// 2 with a cut child at level 3 becomes level 0 with a child at level 1.
    /// </summary>
    private void FixHierarchyLevelsForPreview(HashSet<Guid> cutDocumentIds)
    {
        if (!ShowHierarchy) return;

        var levelAdjustments = new Dictionary<Guid, int>();

        for (int i = 0; i < _documents.Count; i++)
        {
            var doc = _documents[i];
            
            if (cutDocumentIds.Contains(doc.DocumentId))
            {
                var parentIsAlsoBeingCut = doc.ParentDocumentId.HasValue && 
                                           cutDocumentIds.Contains(doc.ParentDocumentId.Value);
                
                if (!parentIsAlsoBeingCut)
                {
                    if (doc.Level.HasValue && doc.Level.Value > 0)
                    {
                        var oldLevel = doc.Level.Value;
                        // The recorded shift is what that row's cut descendants will receive. A
                        // cut root already at level 0, or with no level, gets no entry, so its
                        // descendants are left as they are.
                        levelAdjustments[doc.DocumentId] = -oldLevel;  // Negative of the old level
                        doc.Level = 0;
                    }
                }
                else 
                {
                    // This pass only reaches children listed after an already adjusted parent. The
                    // second loop covers the rest.
                    if (doc.ParentDocumentId.HasValue && levelAdjustments.ContainsKey(doc.ParentDocumentId.Value))
                    {
                        var parentAdjustment = levelAdjustments[doc.ParentDocumentId.Value];
                        levelAdjustments[doc.DocumentId] = parentAdjustment;
                        if (doc.Level.HasValue)
                        {
                            doc.Level = Math.Max(0, doc.Level.Value + parentAdjustment);
                        }
                    }
                }
            }
        }

        for (int i = 0; i < _documents.Count; i++)
        {
            var doc = _documents[i];
            if (cutDocumentIds.Contains(doc.DocumentId) && 
                levelAdjustments.TryGetValue(doc.DocumentId, out var adjustment))
            {
                // Rows already in levelAdjustments are skipped by AdjustChildrenLevels, so no row
                // is shifted twice.
                AdjustChildrenLevels(doc.DocumentId, adjustment, cutDocumentIds, levelAdjustments);
            }
        }
    }

    /// <summary>
    /// Walks the cut descendants of parentId depth first. Each child is recorded before recursing,
    /// so each one is shifted once, and the recursion is as deep as the hierarchy.
    /// </summary>
    private void AdjustChildrenLevels(Guid parentId, int adjustment, HashSet<Guid> cutDocumentIds, 
        Dictionary<Guid, int> levelAdjustments)
    {
        var directChildren = _documents
            .Where(d => cutDocumentIds.Contains(d.DocumentId) && 
                       d.ParentDocumentId == parentId &&
                       !levelAdjustments.ContainsKey(d.DocumentId))
            .ToList();

        foreach (var child in directChildren)
        {
            levelAdjustments[child.DocumentId] = adjustment;
            if (child.Level.HasValue)
            {
                child.Level = Math.Max(0, child.Level.Value + adjustment);
            }

            AdjustChildrenLevels(child.DocumentId, adjustment, cutDocumentIds, levelAdjustments);
        }
    }


    /// <summary>
    /// A full refresh clears every kind of selection and resets PageOffset. The actual reload is
    /// left to the parent's callback.
    /// </summary>
    private async Task RefreshDocuments(bool preserveSelection = false)
    {
        if (!preserveSelection)
        {
            _allDocumentsSelected = false;
            _pageDocumentsSelected = false;
            _selectedDocuments = new List<DocumentListItemViewModel>();
            PageOffset = 0;
        }
        await RefreshDocumentsCallBack.InvokeAsync();
    }

    /// <summary>
    /// Rebuilt on every read, so the action bar sees current values each render. A null SubsetId is
    /// passed as Guid.Empty.
    /// </summary>
    private IDictionary<string, object> ActionBarParameters => new Dictionary<string, object>
    {
        { nameof(DossierId), DossierId },
        { nameof(SubsetId), SubsetId ?? Guid.Empty },
        { nameof(RefreshDocumentsCallBack), _refreshDocumentsFunction },
        { "GetSelectedDocumentsCallBack", _getSelectedDocumentsFunction },
        { "Documents", GetSelectedDocumentsForActionBar() },
        { "CutModeChanged", EventCallback.Factory.Create<bool>(this, HandleCutModeChange) },
        { "NewOrderIndex", _newOrderIndex },
        { nameof(OrderByFieldName), OrderByFieldName ?? string.Empty },
        { nameof(OrderAscending), OrderAscending },
        { "Toast", _toast },
        { "MoveDocumentsCallback", EventCallback.Factory.Create<string>(this, HandleMoveDocuments) },
        {
            "RemoveDocumentsCallback",
            EventCallback.Factory.Create<(IEnumerable<Guid> selectedDocuments, bool allDocumentsSelected)>(
                this,
                async args => await DeleteDocuments(args.selectedDocuments, args.allDocumentsSelected))
        },
        {
            "HardDeleteDocumentsCallback",
            EventCallback.Factory.Create<IEnumerable<Guid>>(this, HardDeleteDocuments)
        },
        { nameof(ChangePageCallBack), EventCallback.Factory.Create<string>(this, ChangePage) },
        { nameof(PageNumber), PageNumber },
        { nameof(TotalDocuments), TotalDocuments },
        { nameof(PageSize), PageSize },
        { "AllDocumentsSelected", _allDocumentsSelected },
        { nameof(ChangePageSizeCallBack), EventCallback.Factory.Create<int>(this, ChangePageSize) },
        { "ShowCreateExportDialogCallBack", EventCallback.Factory.Create(this, OpenSelectionExportDialog) },
        { "CheckAllDocumentsCallBack", EventCallback.Factory.Create<bool>(this, CheckAllDocuments) },
        { nameof(CutMode), CutMode },
        { "CutDocuments", _cutDocuments ?? new List<DocumentListItemViewModel>() },
        {
            "ManualRefreshPauseChanged", 
            EventCallback.Factory.Create<bool>(this, HandleManualRefreshPauseChanged)
        },
        { "IsRefreshManuallyPaused", _isManuallyPaused },
        { nameof(IsCommentPage), IsCommentPage },
    };

    public void ChangePage(string direction)
    {
        // Forgets the shift-click anchor and the page-checked flag, since both apply only to the
        // page being left. The parent's callback is not awaited.
        _lastDocumentSelected = null;
        _pageDocumentsSelected = false;
        ChangePageCallBack.InvokeAsync(direction);
    }

    public void ChangePageSize(int newSize)
    {
        _lastDocumentSelected = null;
        _pageDocumentsSelected = false;
        ChangePageSizeCallBack.InvokeAsync(newSize);
    }

    private async Task OpenSelectionExportDialog()
    {
        // The dialog host reference must be set before this runs, or it throws.
        if (_selectionExportDialogHost is null)
        {
            throw new InvalidOperationException("Ref to SelectionExportDialogHost is required!");
        }

        var selectedDocuments = await GetSelectedDocuments();
        if (selectedDocuments.Count == 0)
        {
            return;
        }

        await _selectionExportDialogHost.OpenAsync(
            DossierId,
            selectedDocuments.Select(document => document.DocumentId));
    }

    /// <summary>
    /// Resolves the selection into document view models. In all-selected mode the ids collected
    /// here are the unchecked rows, and the server hierarchy is asked with true.
    /// </summary>
    private async Task<IReadOnlyCollection<DocumentListItemViewModel>> GetSelectedDocuments()
    {
        var selectedIds = _selectedDocuments.Select(x => x.DocumentId).ToList();

        if (_allDocumentsSelected)
        {
            return await GetDocumentHierarchy(selectedIds, true);
        }

        if (_selectedDocuments.Count == 0)
        {
            return Array.Empty<DocumentListItemViewModel>();
        }

        if (SearchParameters is null)
        {
            // Without search parameters, the locally held selection is returned as it is.
            return _selectedDocuments.AsReadOnly();
        }

        List<DocumentListItemViewModel> hierarchyDocuments;
        try
        {
            hierarchyDocuments = await GetDocumentHierarchy(selectedIds, false);
        }
        catch (Exception)
        {
            // If the hierarchy lookup fails, the local selection is used instead, so export and
            // move still get a result.
            hierarchyDocuments = _selectedDocuments.ToList();
        }

        if (_allDocumentsSelected)
        {
            _totalProcessingDocs = hierarchyDocuments.Count;
            return hierarchyDocuments.AsReadOnly();
        }

        // Only the explicitly selected ids are kept, and _totalProcessingDocs records how many
        // there are.
        var result = hierarchyDocuments.Where(d => selectedIds.Contains(d.DocumentId)).ToList().AsReadOnly();
        _totalProcessingDocs = result.Count;
        return result;
    }

    /// <summary>
    /// Only rows on the current page that are in the selection, kept in page order.
    /// </summary>
    private ReadOnlyCollection<DocumentListItemViewModel> GetSelectedDocumentsForView()
    {
        return _documents.Where(d => _selectedDocuments.Any(doc => doc.DocumentId == d.DocumentId)).ToList()
            .AsReadOnly();
    }
}
