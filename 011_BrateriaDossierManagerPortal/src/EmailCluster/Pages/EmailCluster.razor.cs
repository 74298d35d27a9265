/*
 * Renders a routed Blazor page that shows one dossier's emails either as a table or as a graph
 * drawn by a JavaScript module, and lets the user filter the list, focus on one email and start
 * deletes. Data flows from IEmailService through GetEmails into Emails, Nodes and Edges.
 * RefreshEmails is the reload path that the filter, selection and dialog-submit handlers end in.
 * Selections come back from the table through SelectEmailsCallBack and from the graph through the
 * JS-invokable SetSelectedNodeIds. The filter flags and SelectedDocumentId decide each query; the
 * module and self reference set on first render must exist before UpdateGraph can push data to
 * JavaScript.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaButton;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using Brateria.DossierManager.Portal.Common.Extensions;
using Brateria.DossierManager.Portal.Common.Toast;
using Brateria.DossierManager.Portal.Core.EmailCluster.Services;
using Brateria.DossierManager.Portal.Core.EmailCluster.ViewModels;
using Brateria.DossierManager.Portal.Documents.Components;
using Brateria.DossierManager.Portal.EmailCluster.Components;
using Microsoft.Extensions.Logging;
using Brateria.DossierManager.Portal.Common.Components.Loader;
using StyleType = Brateria.DossierManager.Portal.ComponentLibrary.Styles.Type;

namespace Brateria.DossierManager.Portal.EmailCluster.Pages;

/// <summary>
/// The route takes an integer DossierId; an optional documentId can also arrive through the query
/// string.
/// </summary>
[Route("dossier/{DossierId:int}/emails")]
public class EmailCluster : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Added as a bare attribute to every element this page builds, and also written inline in the
    /// literal markup fragments, so all rendered elements carry the same marker.
    /// </summary>
    const string ScopeId = "b-6tq4sohrpr";

    [Inject] protected IJSRuntime JSRuntime { get; set; } = null!;

    /// <summary>
    /// Bound from the route segment and passed on to the service query, the action bar, the table
    /// and both delete dialogs.
    /// </summary>
    [Parameter] public int DossierId { get; set; }

    /// <summary>
    /// Optional starting document taken from the query string; RefreshEmails uses it only while
    /// SelectedDocumentId is null.
    /// </summary>
    [Parameter]
    [SupplyParameterFromQuery(Name = "documentId")]
    public Guid? DocumentId { get; set; }

    /// <summary>
    /// Visibility flags passed as IsVisible to the two confirmation dialogs. The Show…Dialog
    /// methods set them true and the close handlers set them false; they stay null until a dialog
    /// is first opened.
    /// </summary>
    bool? _showConfirmHardDeleteDocumentsDialog;
    /// <summary>
    /// Filled by AddComponentReferenceCapture in BuildRenderTree, so it stays null until the page
    /// has rendered once; the dialog methods throw while it is null.
    /// </summary>
    ConfirmHardDeleteDocumentsDialog? _confirmHardDeleteDocumentsDialog = null!;
    bool? _showConfirmDeleteDocumentsDialog;
    ConfirmDeleteDocumentsDialog? _confirmDeleteDocumentsDialog = null!;
    /// <summary>
    /// Delegates created once in the constructor, so each rebuild of ActionBarParameters hands the
    /// action bar the same instances.
    /// </summary>
    readonly Func<Task> _refreshEmailsFunction;
    readonly Func<IReadOnlyCollection<EmailViewModel>?> _getSelectedEmailsFunction;

    /// <summary>
    /// Result of the last successful query; null until then, which makes the page render its
    /// loading text.
    /// </summary>
    public IReadOnlyCollection<EmailViewModel>? Emails { get; set; }
    /// <summary>
    /// Lazy LINQ queries over Emails built in GetEmails; they are evaluated each time they are
    /// enumerated, for example when passed to initializeGraph.
    /// </summary>
    public IEnumerable<Edge>? Edges { get; set; }
    public IEnumerable<Node>? Nodes { get; set; }
    /// <summary>
    /// Document the cluster query centres on. A table or graph selection sets it, DeselectEmail
    /// clears it, and while it is set it takes precedence over DocumentId.
    /// </summary>
    public Guid? SelectedDocumentId { get; set; }
    /// <summary>
    /// Single node picked in the graph; it drives the info panel and every RefreshEmails clears it.
    /// </summary>
    public Guid? SelectedDocumentIdFromVis { get; set; }
    /// <summary>
    /// All node ids last reported by the graph; read by GetSelectedEmails and by SelectEmail.
    /// </summary>
    public List<Guid>? SelectedDocumentIds { get; set; }

    /// <summary>
    /// Looked up on each access, so it is null when no node or several nodes are picked, or when
    /// the id is no longer in Emails.
    /// </summary>
    public EmailViewModel? SelectedDocumentFromVis => Emails?.FirstOrDefault(x => x.DocumentId == SelectedDocumentIdFromVis);

    public EmailViewModel? SelectedDocument { get; set; }

    /// <summary>
    /// Query filters sent to the service as onlyEndpoints and onlyWithRelation; each handler that
    /// changes them leaves at most one of the two true.
    /// </summary>
    bool _showOnlyLastEmails = false;
    bool _onlyWithRelation = false;
    /// <summary>
    /// True for the graph view and false for the table, so the table is the starting view.
    /// </summary>
    bool _ViewGraph { get; set; }
    /// <summary>
    /// Passed to EmailTable as ShowHierarchy; ShowLastEmails turns it off, while the other filters
    /// and SelectEmail turn it on.
    /// </summary>
    bool _showHierarchy { get; set; } = true;
    [Inject] ILogger<EmailCluster> _logger { get; set; } = null!;
    [Inject] IEmailService _emailService { get; set; } = null!;

    /// <summary>
    /// Handed to graph.js so it can call SetSelectedNodeIds; created on first render and disposed
    /// in DisposeAsync.
    /// </summary>
    DotNetObjectReference<EmailCluster>? _selfReference;
    /// <summary>
    /// Maps each email's message Id to its DocumentId so that InReplyTo values can be turned into
    /// graph edges.
    /// </summary>
    Dictionary<string, Guid>? _messageIdToDocumentId { get; set; }
    /// <summary>
    /// SwitchView resets these so that the next OnAfterRenderAsync redraws the graph or reloads the
    /// table once.
    /// </summary>
    bool _graphInitialized = false;
    bool _tableInitialized = false;
    bool _emailsLoading = false;
    /// <summary>
    /// Sent to the service as includePredecessors. When no email is the focus, the filter handlers
    /// force it true; otherwise they keep the value SelectEmail chose.
    /// </summary>
    bool _includePredecessors = false;
    /// <summary>
    /// True while a single email is the focus; it shows the badge and disables the Alle button.
    /// </summary>
    bool _emailSelected = false;
    /// <summary>
    /// Built in the constructor and handed to EmailTable; it unpacks the (documentId,
    /// withPredecessors) tuple and calls SelectEmailFromTable.
    /// </summary>
    public EventCallback<(Guid, bool)> SelectEmailsCallBack { get; set; }

    /// <summary>
    /// The instance made here is the value only until the first render, when the captured RenviRo
    /// reference replaces it.
    /// </summary>
    RenviRo _toast = new RenviRo();
    [Inject] ToastService _toastService { get; set; } = null!;
    /// <summary>
    /// Whether any document picked for deletion has children. Both dialog methods recompute it, and
    /// it is passed to the hard-delete dialog as HasChildren.
    /// </summary>
    bool _hasChildren = false;
    bool _isProcessing = false;
    /// <summary>
    /// Count of the emails in the last GetSelectedEmails result.
    /// </summary>
    int _totalProcessingDocs = 0;
    [Inject] NavigationManager NavigationManager { get; set; } = null!;
    [Inject] LoaderService _loaderService { get; set; } = null!;

    protected override async Task OnInitializedAsync()
    {
        _showOnlyLastEmails = false;
        _onlyWithRelation = false;
        // SelectedDocumentId normally has no value yet on first load, which makes predecessors
        // included.
        _includePredecessors = SelectedDocumentId == null;
        await RefreshEmails();
    }

    /// <summary>
    /// Runs after OnInitializedAsync on the first load and again each time parameters are set, such
    /// as a new DossierId or documentId, so the cluster is refetched and the graph redrawn when it
    /// is shown.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await RefreshEmails();
        await UpdateGraph();
    }

    /// <summary>
    /// Wires the delegates and the table callback up front. Creating the EventCallback with this as
    /// receiver makes Blazor re-render this page after the callback completes.
    /// </summary>
    public EmailCluster()
    {
        _getSelectedEmailsFunction = GetSelectedEmails;
        _refreshEmailsFunction = RefreshEmails;
        SelectEmailsCallBack =
            EventCallback.Factory.Create<(Guid, bool)>(this, async args =>
            {
                var (documentId, withPredecessors) = args;
                await SelectEmailFromTable(documentId, withPredecessors);
            });
    }

    /// <summary>
    /// Filters Emails down to the ids last reported by the graph and records their number in
    /// _totalProcessingDocs. It returns an empty collection when either list is null. Example:
    /// three loaded emails with two of their ids selected give a list of two and a count of 2.
    /// </summary>
    public IReadOnlyCollection<EmailViewModel> GetSelectedEmails()
    {
        if (SelectedDocumentIds == null || Emails == null)
        {
            return [];
        }
        else
        {
            var selectedEmails = Emails
                .Where(x => SelectedDocumentIds!.Contains(x.DocumentId))
                .ToList();
            _totalProcessingDocs = selectedEmails.Count;
            return selectedEmails;
        }
    }

    /// <summary>
    /// Clears the graph pick, queries with the current filters, renders, and then redraws the graph
    /// when it is shown. The finally block resets the loading flag even if the graph call throws;
    /// failures of the query itself are handled inside GetEmails.
    /// </summary>
    public async Task RefreshEmails()
    {
        _emailsLoading = true;
        SelectedDocumentIdFromVis = null;
        // A selection from the table or graph outranks the documentId from the query string.
        await GetEmails(SelectedDocumentId ?? DocumentId, _showOnlyLastEmails, _onlyWithRelation, _includePredecessors);
        // InvokeAsync runs StateHasChanged on the renderer's dispatcher, whichever path reached
        // RefreshEmails.
        await InvokeAsync(StateHasChanged);

        try
        {
            if (_ViewGraph)
            {
                await UpdateGraph();
            }
        }
        finally
        {
            _emailsLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Called from graph.js through the reference this page handed it, so each page gets only the
    /// selections of its own graph. A null list leaves the selection unchanged, and an empty list
    /// clears it.
    /// </summary>
    [JSInvokable]
    public Task SetSelectedNodeIds(List<Guid>? documentIds)
    {
        if (documentIds is null)
            return Task.CompletedTask;

        SelectedDocumentIds = documentIds;

        // With exactly one id, that node feeds the info panel; with two or more, the panel falls
        // back to its multi-selection text.
        if (documentIds?.Count == 1)
        {
            SelectedDocumentIdFromVis = documentIds.First();
        }
        else
        {
            SelectedDocumentIdFromVis = null;
        }

        // Sets every loaded email's IsSelected to match the graph selection.
        foreach (var email in Emails)
        {
            email.IsSelected = documentIds!.Contains(email.DocumentId);
        }

        // This is a call from JavaScript, outside a component event handler, so the re-render has
        // to be requested explicitly.
        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Rebuilt on every access and passed to a DynamicComponent of type EmailTableActionBar, so the
    /// keys must match that component's parameter names. Emails falls back to an empty array.
    /// IsGraph is true because only the graph branch renders the action bar.
    /// </summary>
    IDictionary<string, object> ActionBarParameters => new Dictionary<string, object>
    {
        { "DossierId", DossierId },
        { "RefreshEmailsCallBack", _refreshEmailsFunction },
        { "GetSelectedEmailsCallBack", _getSelectedEmailsFunction },
        { "Emails", Emails ?? Array.Empty<EmailViewModel>() },
        { "Toast", _toast },
        { "IsGraph", true },
        {"RemoveDocumentsCallback", EventCallback.Factory.Create<(IEnumerable<Guid> documentIds, bool allDocumentsCanBeDeleted)>(this, args =>
        {
            (var documentIds, var allDocumentsCanBeDeleted) = args;
            DeleteDocuments(documentIds, allDocumentsCanBeDeleted);
        })  },
        {"HardDeleteDocumentsCallback", EventCallback.Factory.Create<IEnumerable<Guid>>(this, HardDeleteDocuments)  }
    };

    /// <summary>
    /// Materializes the ids and opens the soft-delete confirmation. The deletion itself happens in
    /// the dialog, whose OnSubmitCallBack reloads the list.
    /// </summary>
    void DeleteDocuments(IEnumerable<Guid> documentIds, bool allDocumentsCanBeDeleted)
    {
        ShowConfirmDeleteDialog(documentIds.ToList(), DossierId, allDocumentsCanBeDeleted: allDocumentsCanBeDeleted);
    }

    /// <summary>
    /// Materializes the ids and opens the hard-delete confirmation; a submit in that dialog reloads
    /// the list.
    /// </summary>
    void HardDeleteDocuments(IEnumerable<Guid> documentIds)
    {
        ShowConfirmHardDeleteDialog(documentIds.ToList(), DossierId);
    }

    /// <summary>
    /// Throws unless the dialog reference has been captured and a list is loaded. It works out
    /// whether any chosen document has children, hands everything to the dialog through SetData,
    /// then sets IsVisible for the next render. Example: ids A and B, where only B has children,
    /// give _hasChildren true.
    /// </summary>
    Task ShowConfirmDeleteDialog(IReadOnlyCollection<Guid> documentIds, int dossierId, Guid? subsetId = null, bool allDocumentsCanBeDeleted = true)
    {
        if (_confirmDeleteDocumentsDialog == null)
        {
            throw new InvalidOperationException("Ref to _ConfirmDeleteDocumentsDialog is required!");
        }

        if (Emails == null)
        {
            throw new RequiredPropertyIsNullException("Emails should not be null!");
        }

        _hasChildren = Emails
            .Where(x => documentIds.Contains(x.DocumentId))
            .Any(y => y.HasChildren);

        _confirmDeleteDocumentsDialog.SetData(documentIds, dossierId, subsetId, allDocumentsCanBeDeleted, _hasChildren);
        _showConfirmDeleteDocumentsDialog = true;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Runs the same checks as the soft-delete path, but this dialog receives HasChildren as a
    /// render parameter from _hasChildren rather than through SetData.
    /// </summary>
    Task ShowConfirmHardDeleteDialog(List<Guid> documentIds, int dossierId, Guid? subsetId = null)
    {
        if (_confirmHardDeleteDocumentsDialog == null)
        {
            throw new InvalidOperationException("Ref to _ConfirmDeleteDocumentsDialog is required!");
        }

        if (Emails == null)
        {
            throw new RequiredPropertyIsNullException("Emails should not be null!");
        }

        _hasChildren = Emails
            .Where(x => documentIds.Contains(x.DocumentId))
            .Any(y => y.HasChildren);

        _confirmHardDeleteDocumentsDialog.SetData(documentIds, dossierId, subsetId);
        _showConfirmHardDeleteDocumentsDialog = true;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Fetches the cluster and derives the graph data: one node per email, and one edge from the
    /// replied-to email to the reply. Example: email B whose InReplyTo equals A's Id gives an edge
    /// from A's DocumentId to B's; an InReplyTo naming a message outside the result gives no edge.
    /// On an HTTP failure Emails keeps its previous value.
    /// </summary>
    async Task GetEmails(Guid? documentId, bool onlyEndpoints, bool onlyWithRelation, bool includePredecessors)
    {
        try
        {
            Emails = await _emailService.GetEmailCluster(DossierId, documentId, onlyEndpoints, onlyWithRelation, includePredecessors);
            // ToDictionary throws ArgumentException on a repeated Id, and the catch below does not
            // handle that exception type.
            _messageIdToDocumentId = Emails.ToDictionary(x => x.Id, x => x.DocumentId);
            // Removed emails get a shortened, struck-through label and the deleted group; the full
            // file name goes in title.
            Nodes = Emails.Select(e => new Node(id: e.DocumentId, label: e.IsRemoved ? StrikeThroughText(CreateShortTile(e.FileName)) : CreateShortTile(e.FileName), groupName: e.IsRemoved ? "deleted" : "default", title: e.FileName));
            Edges = Emails.Where(e => e.InReplyTo != null && _messageIdToDocumentId.ContainsKey(e.InReplyTo!))
                .Select(e => new Edge(from: _messageIdToDocumentId[e.InReplyTo!], to: e.DocumentId));
        }
        catch (HttpRequestException httpRequestException)
        {
            // A 403 gives a warning toast and navigation to the application's base URI; any other
            // HTTP failure is logged with its status and reported through a toast.
            if (httpRequestException.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                _toastService?.OpenWarningToast("Er zijn mogelijk meerdere omgevingen actief. Sluit deze eerst en probeer het daarna opnieuw.", "Je kunt dit dossier nu niet openen. ");
                NavigationManager.NavigateTo(NavigationManager.BaseUri, forceLoad: false, replace: false);
            }
            else
            {
                _logger.LogWarning(httpRequestException, "Failed to load email cluster for dossier {DossierId} (status {StatusCode}).", DossierId, httpRequestException.StatusCode);
                _toastService?.OpenWarningToast("Het laden van de e-mails is mislukt. Probeer het opnieuw.", "Laden mislukt");
            }
        }
    }

    /// <summary>
    /// Only hides the dialog; the reload after a delete comes from OnSubmitCallBack. Throws if the
    /// dialog has not been captured yet.
    /// </summary>
    void ConfirmDeleteDialogClosed()
    {
        if (_confirmDeleteDocumentsDialog == null)
        {
            throw new InvalidOperationException("Ref to _showConfirmDeleteDocumentsDialog is required!");
        }

        _showConfirmDeleteDocumentsDialog = false;
    }

    void ConfirmHardDeleteDialogClosed()
    {
        if (_confirmHardDeleteDocumentsDialog == null)
        {
            throw new InvalidOperationException("Ref to _showConfirmDeleteDocumentsDialog is required!");
        }

        _showConfirmHardDeleteDocumentsDialog = false;
    }

    /// <summary>
    /// Entry point for the table. The chosen id is stored first, so SelectEmail does not read the
    /// graph selection.
    /// </summary>
    public async Task SelectEmailFromTable(Guid documentId, bool withPredecessors)
    {
        SelectedDocumentId = documentId;
        await SelectEmail(withPredecessors, true);
    }

    /// <summary>
    /// The first render loads graph.js and initializes it even in table view. After that, the flags
    /// allow one follow-up per view switch: a graph redraw, or in table view a reload after a
    /// non-first render.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            try
            {
                // The reference must exist before the graph can raise selection callbacks into
                // SetSelectedNodeIds.
                _selfReference = DotNetObjectReference.Create(this);
                // Any interop error in this block is logged with its message only, and the page
                // keeps rendering.
                _module = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "/js/graph.js");
                await _module.InvokeVoidAsync("initializeGraph", Nodes, Edges, _selfReference);
            }
            catch (Exception e)
            {
                _logger.LogError("JavaScript interop failed. Circuit may have disconnected: {Message}", e.Message);
            }
        }

        if (!_graphInitialized)
        {
            _graphInitialized = true;
            // Runs once after each view switch because SwitchView clears the flag; UpdateGraph
            // itself does nothing in table view.
            await UpdateGraph();
        }

        // Table view reloads once after a render that is not the first, either after the initial
        // load or after a switch back from the graph.
        if (!_ViewGraph && !firstRender && !_tableInitialized)
        {
            _tableInitialized = true;
            await RefreshEmails();
        }
    }

    /// <summary>
    /// Clears the focus document and reloads the cluster, leaving the filter flags as they were.
    /// </summary>
    async Task DeselectEmail()
    {
        try
        {
            SelectedDocumentId = null;
            SelectedDocument = null;
            _emailSelected = false;
            await RefreshEmails();
            await UpdateGraph();
        }
        catch (Exception e)
        {
            _logger.LogError("Something went wrong: {Message}", e.Message);
        }
    }

    /// <summary>
    /// Makes one email the focus. From the table, SelectedDocumentId is already set; from the
    /// graph, it is taken from the selection, and the method returns early if there is none. It
    /// then switches to the relation filter with the given predecessor choice, turns on hierarchy
    /// and reloads.
    /// </summary>
    async Task SelectEmail(bool includePredecessors, bool fromTable = false)
    {
        try
        {
            if (SelectedDocumentIds == null && !fromTable)
            {
                return;
            }

            if (!fromTable)
            {
                // SingleOrDefault throws when more than one node is selected; the catch below logs
                // it, and SelectedDocumentId stays unchanged.
                SelectedDocumentId = SelectedDocumentIds!.SingleOrDefault();
            }

            // Looked up before the reload, so the badge shows the email as it was in the previous
            // result.
            SelectedDocument = Emails?.FirstOrDefault(x => x.DocumentId == SelectedDocumentId);
            _showOnlyLastEmails = false;
            _onlyWithRelation = true;
            _includePredecessors = includePredecessors;
            _showHierarchy = true;
            _emailSelected = true;
            await RefreshEmails();
            await UpdateGraph();
        }
        catch (Exception e)
        {
            _logger.LogError("Something went wrong: {Message}", e.Message);
        }
    }

    async Task ShowAllEmails()
    {
        try
        {
            // Returns at once when both flags are false or a focus document is set. Example: with
            // _onlyWithRelation true and no focus document, the filters clear and the list
            // reloads.
            if ((!_showOnlyLastEmails && !_onlyWithRelation) || SelectedDocumentId != null)
            {
                return;
            }

            _showOnlyLastEmails = false;
            _onlyWithRelation = false;
            // Forced true when no email is the focus; otherwise it keeps the predecessor choice
            // from SelectEmail.
            _includePredecessors = !_emailSelected || _includePredecessors;
            await RefreshEmails();
            _showHierarchy = true;
            await UpdateGraph();
        }
        catch (Exception e)
        {
            _logger.LogError("Something went wrong: {Message}", e.Message);
        }
    }

    /// <summary>
    /// Switches to last-emails-only, dropping the relation filter and hiding the hierarchy in the
    /// table; a repeat click is ignored.
    /// </summary>
    async Task ShowLastEmails()
    {
        try
        {
            if (_showOnlyLastEmails)
            {
                return;
            }

            _showOnlyLastEmails = true;
            _onlyWithRelation = false;
            _includePredecessors = !_emailSelected || _includePredecessors;
            await RefreshEmails();
            _showHierarchy = false;
            await UpdateGraph();
        }
        catch (Exception e)
        {
            _logger.LogError("Something went wrong: {Message}", e.Message);
        }
    }

    /// <summary>
    /// Switches to the relation-only filter; does nothing if it is already on, including after
    /// SelectEmail has turned it on.
    /// </summary>
    async Task ShowOnlyPredecessors()
    {
        try
        {
            if (_onlyWithRelation)
            {
                return;
            }

            _showOnlyLastEmails = false;
            _onlyWithRelation = true;
            _includePredecessors = !_emailSelected || _includePredecessors;
            await RefreshEmails();
            _showHierarchy = true;
            await UpdateGraph();
        }
        catch (Exception e)
        {
            _logger.LogError("Something went wrong: {Message}", e.Message);
        }
    }

    /// <summary>
    /// Re-sends the full node and edge lists to initializeGraph rather than updating them in place.
    /// It acts only in graph view and relies on the first render having set _module and
    /// _selfReference.
    /// </summary>
    async Task UpdateGraph()
    {
        if (_ViewGraph)
        {
            await _module.InvokeVoidAsync("initializeGraph", Nodes, Edges, _selfReference);
            StateHasChanged();
        }
    }

    /// <summary>
    /// A repeat click on the active view does nothing. Resetting the init flags makes the render
    /// that follows run the matching after-render step.
    /// </summary>
    void SwitchView(bool newGraphView)
    {
        if (_ViewGraph == newGraphView)
        {
            return;
        }

        _ViewGraph = newGraphView;
        StateHasChanged();
        _graphInitialized = false;
        _tableInitialized = false;
    }

    /// <summary>
    /// Shortens a graph node label. Text is cut only when its length minus one exceeds 15, so 17
    /// characters become the first 15 plus two dots, while 16 or fewer, or an empty string, come
    /// back unchanged.
    /// </summary>
    static string CreateShortTile(string text)
    {
        if (text.Length-1 > 15)
        {
            return text[..15] + "..";
        }
        return text;
    }

    /// <summary>
    /// Follows each UTF-16 char with U+0336, so "ab" becomes four chars and every label doubles in
    /// length.
    /// </summary>
    static string StrikeThroughText(string text)
    {
        var stringBuilder = new System.Text.StringBuilder();

        foreach (var c in text)
        {
            stringBuilder.Append(c + "\u0336"); // Append character and combining long stroke overlay
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Calls cleanupTooltips through the InvokeVoidSafeAsync helper, then disposes the self
    /// reference so graph.js can no longer call SetSelectedNodeIds.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await JSRuntime.InvokeVoidSafeAsync("cleanupTooltips");
        _selfReference?.Dispose();
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Builds, in order, the title, a sticky header with the view toggle, the focus badge, the
    /// filter buttons and refresh, then loading text, graph or table, and finally the toast and the
    /// two dialogs whose references are captured. Each call site has a fixed sequence number so
    /// that renders can be diffed against each other.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "E-mails")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "page-container");
        builder.AddAttribute(6, ScopeId);

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "row mt-3 mb-2 sticky top");
        builder.AddAttribute(9, ScopeId);

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "col d-flex justify-content-start ");
        builder.AddAttribute(12, ScopeId);
        builder.AddMarkupContent(13, "<h4 class=\"text-primary center-text evvivia-margin-0\" b-6tq4sohrpr>E-mails</h4>  \r\n            <div style=\"width:1rem;\" b-6tq4sohrpr></div>\r\n            ");
        builder.OpenComponent<Telerik.Blazor.Components.TelerikButtonGroup>(14);
        builder.AddComponentParameter(15, "SelectionMode", Telerik.Blazor.ButtonGroupSelectionMode.Single);
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(groupBuilder =>
        {
            groupBuilder.OpenComponent<Telerik.Blazor.Components.ButtonGroupButton>(17);
            groupBuilder.AddComponentParameter(18, "Rounded", "full");
            groupBuilder.AddComponentParameter(19, "Size", "sm");
            groupBuilder.AddComponentParameter(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchView(false)));
            // The active view's button is drawn primary and the other light.
            groupBuilder.AddComponentParameter(21, "ThemeColor", !_ViewGraph ? "primary" : "light");
            groupBuilder.AddAttribute(22, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(23, "Tabel")));
            groupBuilder.CloseComponent();
            groupBuilder.AddMarkupContent(24, "\r\n                ");
            groupBuilder.OpenComponent<Telerik.Blazor.Components.ButtonGroupButton>(25);
            groupBuilder.AddComponentParameter(26, "Rounded", "full");
            groupBuilder.AddComponentParameter(27, "Size", "sm");
            groupBuilder.AddComponentParameter(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchView(true)));
            groupBuilder.AddComponentParameter(29, "ThemeColor", _ViewGraph ? "primary" : "light");
            groupBuilder.AddAttribute(30, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(31, "Visueel")));
            groupBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(32, "\r\n   \r\n    ");

        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "col d-flex justify-content-end gap-2");
        builder.AddAttribute(35, ScopeId);

        // The badge appears only while an email is the focus; clicking it calls DeselectEmail.
        if (SelectedDocument != null && _emailSelected)
        {
            builder.OpenElement(36, "span");
            builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeselectEmail));
            builder.AddAttribute(38, "class", "email-badge");
            builder.AddAttribute(39, ScopeId);
            builder.OpenElement(40, "span");
            builder.AddAttribute(41, ScopeId);
            builder.AddContent(42, SelectedDocument.FileName);
            builder.CloseElement();
            builder.AddMarkupContent(43, "\r\n                    <i class=\"bi bi-x-circle x-circle red\" b-6tq4sohrpr></i>\r\n                    <i class=\"bi bi-x-circle-fill x-circle-fill red\" b-6tq4sohrpr></i>");
            builder.CloseElement();
        }

        builder.OpenComponent<Telerik.Blazor.Components.TelerikButtonGroup>(44);
        builder.AddComponentParameter(45, "SelectionMode", Telerik.Blazor.ButtonGroupSelectionMode.Single);
        builder.AddAttribute(46, "ChildContent", (RenderFragment)(groupBuilder =>
        {
            groupBuilder.OpenComponent<Telerik.Blazor.Components.ButtonGroupButton>(47);
            // Disabled while an email is the focus.
            groupBuilder.AddComponentParameter(48, "Enabled", !_emailSelected);
            groupBuilder.AddComponentParameter(49, "Rounded", "full");
            groupBuilder.AddComponentParameter(50, "Size", "sm");
            groupBuilder.AddComponentParameter(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAllEmails));
            // Highlighted only when neither filter is on.
            groupBuilder.AddComponentParameter(52, "ThemeColor", !_showOnlyLastEmails && !_onlyWithRelation ? "primary" : "light");
            groupBuilder.AddAttribute(53, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(54, "Alle")));
            groupBuilder.CloseComponent();
            groupBuilder.AddMarkupContent(55, "\r\n            ");
            groupBuilder.OpenComponent<Telerik.Blazor.Components.ButtonGroupButton>(56);
            groupBuilder.AddComponentParameter(57, "Rounded", "full");
            groupBuilder.AddComponentParameter(58, "Size", "sm");
            groupBuilder.AddComponentParameter(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowOnlyPredecessors));
            groupBuilder.AddComponentParameter(60, "ThemeColor", _onlyWithRelation ? "primary" : "light");
            groupBuilder.AddAttribute(61, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(62, "Alleen met relatie")));
            groupBuilder.CloseComponent();
            groupBuilder.AddMarkupContent(63, "\r\n            ");
            groupBuilder.OpenComponent<Telerik.Blazor.Components.ButtonGroupButton>(64);
            groupBuilder.AddComponentParameter(65, "Rounded", "full");
            groupBuilder.AddComponentParameter(66, "Size", "sm");
            groupBuilder.AddComponentParameter(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowLastEmails));
            groupBuilder.AddComponentParameter(68, "ThemeColor", _showOnlyLastEmails ? "primary" : "light");
            groupBuilder.AddAttribute(69, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(70, "Alleen de laatsten")));
            groupBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(71, "\r\n    ");

        builder.OpenComponent<EvviviaButton>(72);
        builder.AddComponentParameter(73, "OnButtonClick", EventCallback.Factory.Create(this, RefreshEmails));
        builder.AddComponentParameter(74, "Colour", Colour.Secondary);
        builder.AddComponentParameter(75, "Type", StyleType.Outline);
        builder.AddComponentParameter(76, "ToolTip", "Herlaad de lijst met Emails.");
        builder.AddComponentParameter(77, "Icon", "bi-arrow-clockwise me-2");
        builder.AddComponentParameter(78, "ButtonText", "Ververs");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // Emails stays null until the first successful query, so a failed first load keeps showing
        // the loading text.
        if (Emails == null)
        {
            builder.AddMarkupContent(79, "<p b-6tq4sohrpr><em b-6tq4sohrpr>Loading...</em></p>");
        }
        else if (_ViewGraph)
        {
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "graph-action-container");
            builder.AddAttribute(82, ScopeId);

            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "graph-info-container");
            builder.AddAttribute(85, ScopeId);
            // Blazor renders this div empty; nothing in this render tree fills it.
            builder.AddMarkupContent(86, "<div id=\"graph-container\" class=\"graph-container\" b-6tq4sohrpr></div>\r\n                    ");

            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "id", "info-panel");
            builder.AddAttribute(89, "class", "info-panel");
            builder.AddAttribute(90, ScopeId);
            builder.AddMarkupContent(91, "<h4 b-6tq4sohrpr>Informatie</h4>");

            // The details and the two focus buttons appear only when exactly one node is picked
            // and it is still in Emails.
            if (SelectedDocumentIds?.Count == 1 && SelectedDocumentFromVis != null)
            {
                builder.OpenElement(92, "p");
                builder.AddAttribute(93, ScopeId);
                builder.AddContent(94, "Naam: ");
                builder.AddContent(95, SelectedDocumentFromVis?.FileName);
                builder.CloseElement();
                builder.AddMarkupContent(96, "\r\n                            ");

                builder.OpenElement(97, "p");
                builder.AddAttribute(98, ScopeId);
                builder.AddContent(99, "Onderwerp: ");
                builder.AddContent(100, SelectedDocumentFromVis?.Subject);
                builder.CloseElement();
                builder.AddMarkupContent(101, "\r\n                            ");

                builder.OpenElement(102, "p");
                builder.AddAttribute(103, ScopeId);
                builder.AddContent(104, "Datum: ");
                builder.AddContent(105, SelectedDocumentFromVis?.TimeStamp?.ToString("dd-MM-yyyy HH:mm"));
                builder.CloseElement();
                builder.AddMarkupContent(106, "\r\n                            ");

                builder.OpenElement(107, "p");
                builder.AddAttribute(108, ScopeId);
                builder.AddContent(109, "Verzender: ");
                builder.AddContent(110, SelectedDocumentFromVis?.Sender);
                builder.CloseElement();
                builder.AddMarkupContent(111, "\r\n                            ");

                builder.OpenElement(112, "p");
                builder.AddAttribute(113, ScopeId);
                builder.AddContent(114, "Ontvangers: ");
                builder.AddContent(115, string.Join(",", SelectedDocumentFromVis?.Receivers ?? new List<string>()));
                builder.CloseElement();

                builder.OpenComponent<EvviviaButton>(116);
                // The two buttons differ only in includePredecessors: false here and true in the
                // next one.
                builder.AddComponentParameter(117, "OnButtonClick", EventCallback.Factory.Create(this, () => SelectEmail(false, false)));
                builder.AddComponentParameter(118, "Colour", Colour.Primary);
                builder.AddComponentParameter(119, "Type", StyleType.Outline);
                builder.AddComponentParameter(120, "ToolTip", "Toon alle onderliggende mails.");
                builder.AddComponentParameter(121, "ButtonText", "Toon alle onderliggende mails");
                builder.CloseComponent();
                builder.AddMarkupContent(122, "\r\n                            ");

                builder.OpenComponent<EvviviaButton>(123);
                builder.AddComponentParameter(124, "OnButtonClick", EventCallback.Factory.Create(this, () => SelectEmail(true, false)));
                builder.AddComponentParameter(125, "Colour", Colour.Primary);
                builder.AddComponentParameter(126, "Type", StyleType.Outline);
                builder.AddComponentParameter(127, "ToolTip", "Toon alle gerelateerde mails.");
                builder.AddComponentParameter(128, "ButtonText", "Toon alle gerelateerde mails");
                builder.CloseComponent();
            }

            if (SelectedDocumentIds?.Count > 1)
            {
                builder.AddMarkupContent(129, "<p id=\"node-details\" b-6tq4sohrpr>Meerdere emails geselecteerd.</p>");
            }

            // With two or more nodes picked, SelectedDocumentFromVis is null, so this prompt
            // follows the multi-selection text.
            if (SelectedDocumentFromVis == null)
            {
                builder.AddMarkupContent(130, "<p id=\"node-details\" b-6tq4sohrpr>Klik op een e-mail om meer informatie te zien.</p>");
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(131, "\r\n                ");

            builder.OpenElement(132, "div");
            builder.AddAttribute(133, "class", "row graph-row");
            builder.AddAttribute(134, ScopeId);
            // The DynamicComponent receives its parameters from the ActionBarParameters
            // dictionary, which is rebuilt on each render.
            builder.OpenComponent<DynamicComponent>(135);
            builder.AddComponentParameter(136, "Type", typeof(EmailTableActionBar));
            builder.AddComponentParameter(137, "Parameters", ActionBarParameters);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(138, "div");
            builder.AddAttribute(139, "class", "row mb-3 mt-3 flex-grow-1 mx-0 scrollable-table");
            builder.AddAttribute(140, ScopeId);
            builder.OpenElement(141, "div");
            builder.AddAttribute(142, "class", "col ");
            builder.AddAttribute(143, ScopeId);
            builder.OpenComponent<EmailTable>(144);
            // Wraps the existing callback so that selections in the table reach
            // SelectEmailFromTable.
            builder.AddComponentParameter(145, "SelectEmailsCallBack", EventCallback.Factory.Create<(Guid, bool)>(this, SelectEmailsCallBack));
            builder.AddComponentParameter(146, "Emails", Emails ?? Array.Empty<EmailViewModel>());
            builder.AddComponentParameter(147, "DossierId", DossierId);
            builder.AddComponentParameter(148, "ShowHierarchy", _showHierarchy);
            builder.AddComponentParameter(149, "IsLoading", false);
            builder.AddComponentParameter(150, "RefreshEmailsCallBack", EventCallback.Factory.Create(this, RefreshEmails));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(151, "\r\n\r\n");

        builder.OpenComponent<RenviRo>(152);
        // Replaces _toast with the rendered instance, which the action bar receives as Toast.
        builder.AddComponentReferenceCapture(153, value => _toast = (RenviRo)value);
        builder.CloseComponent();
        builder.AddMarkupContent(154, "\r\n");

        builder.OpenComponent<ConfirmDeleteDocumentsDialog>(155);
        builder.AddComponentParameter(156, "IsVisible", _showConfirmDeleteDocumentsDialog);
        builder.AddComponentParameter(157, "CloseCallBack", EventCallback.Factory.Create(this, ConfirmDeleteDialogClosed));
        builder.AddComponentParameter(158, "OnSubmitCallBack", EventCallback.Factory.Create(this, RefreshEmails));
        // This capture fills the field that ShowConfirmDeleteDialog and ConfirmDeleteDialogClosed
        // require.
        builder.AddComponentReferenceCapture(159, value => _confirmDeleteDocumentsDialog = (ConfirmDeleteDocumentsDialog)value);
        builder.CloseComponent();
        builder.AddMarkupContent(160, "\r\n");

        builder.OpenComponent<ConfirmHardDeleteDocumentsDialog>(161);
        // Takes the _hasChildren value computed by whichever dialog method ran last.
        builder.AddComponentParameter(162, "HasChildren", _hasChildren);
        builder.AddComponentParameter(163, "IsVisible", _showConfirmHardDeleteDocumentsDialog);
        builder.AddComponentParameter(164, "CloseCallBack", EventCallback.Factory.Create(this, ConfirmHardDeleteDialogClosed));
        builder.AddComponentParameter(165, "OnSubmitCallBack", EventCallback.Factory.Create(this, RefreshEmails));
        builder.AddComponentReferenceCapture(166, value => _confirmHardDeleteDocumentsDialog = (ConfirmHardDeleteDocumentsDialog)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Module imported from /js/graph.js on first render; UpdateGraph calls initializeGraph on it.
    /// </summary>
    private IJSObjectReference? _module;
}
