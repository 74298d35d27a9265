/*
 * Renders the monitor table: one page of documents in a hand-built Blazor render tree, each row
 * with a selection checkbox, state badges and a row menu, plus a caller-chosen action bar in the
 * footer. Selection is kept in _selectedDocuments, matched by DocumentId, and survives page
 * changes because nothing clears it when Documents changes. The row menu and the action bar's bulk
 * callbacks call IDocumentService, grouped per dossier. On success they show a toast and raise
 * RefreshRequested so the parent reloads the page. GoToDossier may create or switch a virtual
 * tenant user before it navigates with a full page load.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Brateria.DossierManager.Portal.ComponentLibrary;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;
using Brateria.DossierManager.Portal.Common.Components.Table;
using Brateria.DossierManager.Portal.Core.Constants;
using Brateria.DossierManager.Portal.Core.Documents.Services;
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;
using Brateria.DossierManager.Portal.Core.Extensions;
using Brateria.DossierManager.Portal.Core.Monitor.ViewModels;
using Brateria.DossierManager.Portal.Core.Users.Services;
using Brateria.DossierManager.Portal.Documents.Components;
using Brateria.DossierManager.Portal.Documents.Helpers;

namespace Brateria.DossierManager.Portal.GlobalAdmin.Components;

/// <summary>
/// TActionBar is created through DynamicComponent with ActionBarParameters, whose keys are the base
/// class's property names, so every subclass accepts the whole set.
/// </summary>
public class MonitorTable<TActionBar> : ComponentBase where TActionBar : MonitorTableActionBarBase
{
    /// <summary>
    /// Added as a valueless attribute to every element and every hand-written markup string, so
    /// scoped stylesheet rules match; new markup must carry it too.
    /// </summary>
    private const string CssScope = "b-cxyfjakp71";
    /// <summary>
    /// Compared after leading and trailing dots are trimmed and the value is lowercased, so ".MSG"
    /// and "msg" both match.
    /// </summary>
    private static readonly string[] MailExtensions = ["msg", "eml"];
    /// <summary>
    /// Order must match the cells in BuildRow after the checkbox column, which BuildHeader renders
    /// separately; the empty last title sits over the row-menu column, giving 12 columns in both
    /// header and rows.
    /// </summary>
    private static readonly string[] HeaderTitles =
        ["Dossier", "Doc Nr", "Bestand", "Status", "ProcessState", "ErrorState", "Proces Id", "IdP Tenant", "Virtuele Tenant", "Notitie", ""];

    /// <summary>
    /// Set by reference capture during render, so it stays null until the first render completes;
    /// ShowDocumentActivitiesDialog throws if it is still null.
    /// </summary>
    private DocumentActivitiesDialog? _documentActivitiesDialog;
    /// <summary>
    /// Passed as the dialog's IsVisible; null until the dialog is first opened, then toggled
    /// between true and false.
    /// </summary>
    private bool? _showDocumentActivitiesDialog;
    /// <summary>
    /// Captured after render; every use goes through ?. so toasts requested before the first render
    /// are skipped rather than throwing.
    /// </summary>
    private RenviRo? _toast;
    
    [Parameter]
    public bool IsLoading { get; set; }

    /// <summary>
    /// Holds the current page only; this component writes the IsSelected flag on these view models
    /// directly.
    /// </summary>
    [Parameter]
    public List<MonitorDocumentViewModel> Documents { get; set; } = [];

    [Parameter]
    public int PageNumber { get; set; }

    [Parameter]
    public int TotalPages { get; set; }
    
    [Parameter]
    public int TotalDocuments { get; set; }
    
    [Parameter]
    public int PageSize { get; set; }

    [Parameter]
    public EventCallback<int> ChangePageCallback { get; set; }

    [Parameter]
    public EventCallback<int> ChangePageSizeCallback { get; set; }

    /// <summary>
    /// Raised after each successful action so the parent reloads Documents; this component never
    /// fetches the page itself.
    /// </summary>
    [Parameter]
    public EventCallback RefreshRequested { get; set; }

    [Inject]
    private IDocumentService DocumentService { get; set; } = null!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    [Inject]
    private IUserService UserService { get; set; } = null!;

    /// <summary>
    /// Drives the header checkbox and is passed to the action bar as PageSelected.
    /// </summary>
    private bool _pageSelected;
    /// <summary>
    /// Only written, by CheckAllDocumentsFromActionBar.
    /// </summary>
    private bool _allSelected;
    /// <summary>
    /// Selection across pages, keyed by DocumentId, so a document held here as a different object
    /// than the row's instance is still recognised.
    /// </summary>
    private readonly List<MonitorDocumentViewModel> _selectedDocuments = [];

    /// <summary>
    /// Copies of the parent's filters, used only by the select-all query in
    /// CheckAllDocumentsFromActionBar.
    /// </summary>
    private string? _searchTerm;
    private List<DocumentState>? _selectedStates;
    private List<Guid>? _selectedVirtualTenants;
    private List<Guid>? _selectedIdPTenants;
    private List<DocumentState>? _selectedProcessStates;
    private List<DocumentState>? _selectedErrorStates;

    /// <summary>
    /// Keeps the row flag and the cross-page list in step, then recomputes the header checkbox from
    /// the current page.
    /// </summary>
    private void OnRowCheckboxChanged(ChangeEventArgs e, MonitorDocumentViewModel doc)
    {
        // Any non-bool event value counts as unchecked.
        var isChecked = e.Value is bool b && b;
        doc.IsSelected = isChecked;

        if (isChecked)
        {
            // Duplicate guard, so checking the same row twice leaves one entry.
            if (!_selectedDocuments.Any(x => x.DocumentId == doc.DocumentId))
            {
                _selectedDocuments.Add(doc);
            }
        }
        else
        {
            // Looked up by id instead of Remove(doc), because the stored entry may be a different
            // instance with the same DocumentId, such as one loaded by the select-all query.
            var existing = _selectedDocuments.FirstOrDefault(x => x.DocumentId == doc.DocumentId);
            if (existing is not null)
            {
                _selectedDocuments.Remove(existing);
            }
        }

        // Example: with three rows and two checked this is false; checking the third makes it
        // true. An empty page gives true, because All over no items is true.
        _pageSelected = Documents.All(d => d.IsSelected);
    }

    /// <summary>
    /// Header checkbox handler: acts on the current page only, so selections made on other pages
    /// stay in the list.
    /// </summary>
    private void CheckPageDocuments(ChangeEventArgs e)
    {
        // A missing or non-bool value becomes false, which unchecks and removes every row of the
        // page.
        var isChecked = e.Value as bool? ?? false;

        foreach (var doc in Documents)
        {
            doc.IsSelected = isChecked;
            if (isChecked)
            {
                if (!_selectedDocuments.Any(x => x.DocumentId == doc.DocumentId))
                {
                    _selectedDocuments.Add(doc);
                }
            }
            else
            {
                var existing = _selectedDocuments.FirstOrDefault(x => x.DocumentId == doc.DocumentId);
                if (existing is not null)
                {
                    _selectedDocuments.Remove(existing);
                }
            }
        }

        _pageSelected = isChecked;
    }

    /// <summary>
    /// Read-only wrapper over the live list, so later changes to the selection show through it;
    /// passed to Table as SelectedItems.
    /// </summary>
    private IReadOnlyList<MonitorDocumentViewModel> GetSelectedDocumentsForView() => _selectedDocuments.AsReadOnly();

    /// <summary>
    /// The service takes a list of ids plus one dossier id, so a single row is sent as a
    /// one-element list.
    /// </summary>
    private async Task RecoverSingle(MonitorDocumentViewModel doc)
    {
        try
        {
            await DocumentService.RecoverFaultyDocument([doc.DocumentId], doc.DossierId);

            _toast?.ShowSuccess("Document hersteld.", "Reparatie gelukt");
            // Refresh runs only on success; on an exception the error toast is shown and the table
            // is left as it was.
            await RefreshRequested.InvokeAsync();
        }
        catch (Exception ex)
        {
            _toast?.ShowError($"Repareren mislukt: {ex.Message}", "Fout");
        }
    }

    private async Task RecoverAndProcessSingle(MonitorDocumentViewModel doc)
    {
        try
        {
            var response = await DocumentService.RecoverAndProcessFaultyDocument([doc.DocumentId], doc.DossierId);

            // A single-row request, so the result toast compares the offered count against 1.
            ShowRecoverAndProcessResult(response, 1);
            await RefreshRequested.InvokeAsync();
        }
        catch (Exception ex)
        {
            _toast?.ShowError($"Repareren en verwerken mislukt: {ex.Message}", "Fout");
        }
    }

    private async Task DeleteSingle(MonitorDocumentViewModel doc)
    {
        try
        {
            await DocumentService.DeleteDocuments([doc.DocumentId], doc.DossierId);

            _toast?.ShowSuccess("Document verwijderd.", "Verwijderd");
            await RefreshRequested.InvokeAsync();
        }
        catch (Exception ex)
        {
            _toast?.ShowError($"Verwijderen mislukt: {ex.Message}", "Fout");
        }
    }

    /// <summary>
    /// Runs from the row menu. If no row on the current page has this dossier, it navigates at once
    /// without switching tenant.
    /// </summary>
    private async Task GoToDossier(int dossierId)
    {
        var doc = Documents.FirstOrDefault(d => d.DossierId == dossierId);
        if (doc is null)
        {
            NavigationManager.NavigateTo(PageRouteConstants.DossierDocumentsRouteWithId(dossierId), true);
            return;
        }

        try
        {
            // Shown before any awaited call; the message goes in the title slot and the body is
            // empty.
            _toast?.ShowSuccess(string.Empty, $"U wordt doorgestuurd naar dossier: {dossierId}.");
            var currentUser = await UserService.GetSignedInUser();

            // A tenant switch is attempted only when the document has an IdP tenant; otherwise
            // only the navigation in finally happens.
            if (doc.IdPTenantId != null)
            {
                // Candidate users are matched on ExternalTenantId against the document's
                // VirtualTenantId.
                var users = await UserService.GetUsersBySignedInUser();
                var existingUser = users.FirstOrDefault(u => u.ExternalTenantId == doc.VirtualTenantId);

                // Ik ben er vrij zeker van dat dit nooit zal optreden, want voordat we een Monitor.Table renderen hebben we het selecteren/filteren op tenant gedaan
                // En als doc.IdPTenantId bestaat, dan zou er ook een virtuele tenant gebruiker moeten zijn
                if (existingUser is null && currentUser is not null)
                {
                    //We maken een virtuele tenult user voor de huidige gebruiker omdat deze nog niet bestaat voor ons am te handelen als gewone gebruiker in de gegeven tenant context
                    var newTenantUserId = await UserService.CreateUser(currentUser.UserLoginAccountId, doc.VirtualTenantId!.Value, isTenantAdministrator: true, isTenantCoordinator: true, isTenantHandler: true, isTenantReadOnly: false);
                    
                    //Refreshen van de users lijst met de zojuist aangemaakte virtuele gebruiker
                    users = await UserService.GetUsersBySignedInUser();
                }
                
                // The lookup is repeated so a user created just above is found in the refreshed
                // list.
                existingUser = users.FirstOrDefault(u => u.ExternalTenantId == doc.VirtualTenantId);
                
                if (existingUser is not null)
                {
                    // Switches the signed-in login account to the tenant user before the tenant
                    // context is set.
                    await UserService.SetUserLoginAccount(existingUser.UserLoginAccountId);
                    currentUser = await UserService.GetSignedInUser();

                    //Tenant context voor huidige gebruiker (administrator GA) zetten omdat hij navigeert naar een dossier in een andere waar de spanwel op de "overview" pagina niet staat
                    if (doc.VirtualTenantId != null)
                    {
                        await UserService.UpdateVirtualTenant(existingUser.UserLoginAccountId, doc.VirtualTenantId.Value);
                    }
                }
                else
                {
                    // Only a warning: navigation in finally still happens, without the tenant
                    // context.
                    _toast?.ShowWarning("Aanmaken of vinden van tenant gebruiker mislukt.", "Tenant wisselen");
                }
            }
        }
        catch(Exception e)
        {
            // Errors from the user service are shown as a warning and do not stop the navigation
            // in finally.
            _toast?.ShowWarning($"Kon tenant context niet initialiseren: {e.Message}", "Tenant context");
        }
        finally
        {
            // Ga in alle gevallen naar het dossier
            NavigationManager.NavigateTo(PageRouteConstants.DossierDocumentsRouteWithId(dossierId), true);
        }
    }

    /// <summary>
    /// Called by the action bar through RecoverSelectedCallback. One service call per dossier:
    /// selecting A and B from dossier 5 and C from dossier 9 makes two calls. If a later group
    /// throws, earlier groups stay recovered, the selection is kept and no refresh runs. An empty
    /// selection makes no calls but still shows the success toast and refreshes.
    /// </summary>
    public async Task RecoverSelectedAsync()
    {
        try
        {
            foreach (var group in _selectedDocuments.GroupBy(d => d.DossierId))
            {
                await DocumentService.RecoverFaultyDocument(group.Select(d => d.DocumentId).ToList(), group.Key);
            }

            _toast?.ShowSuccess("Geselecteerde documenten hersteld.", "Reparatie gelukt");
            // Cleared only after every group succeeded, so a failure leaves the selection for a
            // retry.
            _selectedDocuments.Clear();
            await RefreshRequested.InvokeAsync();
        }
        catch (Exception ex)
        {
            _toast?.ShowError($"Repareren mislukt: {ex.Message}", "Fout");
        }
    }

    /// <summary>
    /// Only documents passing CanRecoverAndProcess are sent; the rest of the selection is neither
    /// recovered nor processed here, yet is still cleared at the end.
    /// </summary>
    public async Task RecoverAndProcessSelectedAsync()
    {
        try
        {
            // An empty selection returns with no toast and no refresh.
            if (_selectedDocuments.Count == 0) return;

            var processableDocuments = _selectedDocuments
                .Where(MonitorTable<TActionBar>.CanRecoverAndProcess)
                .ToList();

            if (processableDocuments.Count == 0)
            {
                _toast?.ShowWarning(
                    "Alleen documenten met status Afronden uit Opgeslagen of Afgerond kunnen worden gerepareerd en verwerkt.",
                    "Foutieve documentselectie");
                return;
            }

            // Partial selection: warn, then continue with the processable documents.
            if (processableDocuments.Count != _selectedDocuments.Count)
            {
                _toast?.ShowWarning(
                    "Niet alle geselecteerde documenten kunnen worden gerepareerd en verwerkt.",
                    "Foutieve documentselectie");
            }

            var offeredDocumentCount = 0;

            foreach (var group in processableDocuments.GroupBy(d => d.DossierId))
            {
                var response = await DocumentService.RecoverAndProcessFaultyDocument(
                    group.Select(d => d.DocumentId).ToList(),
                    group.Key);

                // Counts ids that received a process id; a null map counts as 0. Example: {a: id,
                // b: null} adds 1.
                offeredDocumentCount += response.DocumentProcessIds?.Values.Count(processId => processId.HasValue) ?? 0;
            }

            // Compared with the processable count, not the selection count: 5 selected, 3
            // processable and 2 offered gives the "2 van 3" warning.
            ShowRecoverAndProcessResult(offeredDocumentCount, processableDocuments.Count);
            _selectedDocuments.Clear();
            await RefreshRequested.InvokeAsync();
        }
        catch (Exception ex)
        {
            _toast?.ShowError($"Repareren en verwerken mislukt: {ex.Message}", "Fout");
        }
    }

    /// <summary>
    /// Overload for a single response: counts ids with a process id, as the bulk path does per
    /// group.
    /// </summary>
    private void ShowRecoverAndProcessResult(
        Brateria.Dossiers.Contracts.V1.Document.Dto.ValidateDocumentsResponseDto result,
        int requestedDocumentCount)
    {
        var offeredDocumentCount = result.DocumentProcessIds?.Values.Count(processId => processId.HasValue) ?? 0;
        ShowRecoverAndProcessResult(offeredDocumentCount, requestedDocumentCount);
    }

    /// <summary>
    /// Three outcomes: all offered gives success; some offered gives a partial warning; none
    /// offered gives a "not offered" warning. Example: 1 of 3 gives "1 van 3 documenten ..."; 0 of
    /// 1 uses the single-document text.
    /// </summary>
    private void ShowRecoverAndProcessResult(int offeredDocumentCount, int requestedDocumentCount)
    {
        if (offeredDocumentCount == requestedDocumentCount)
        {
            _toast?.ShowSuccess(
                requestedDocumentCount == 1
                    ? "Document gerepareerd en aangeboden voor verwerking."
                    : "Geselecteerde documenten gerepareerd en aangeboden voor verwerking.",
                "Aangeboden voor verwerking");
        }
        else if (offeredDocumentCount > 0)
        {
            _toast?.ShowWarning(
                $"{offeredDocumentCount} van {requestedDocumentCount} documenten zijn gerepareerd en aangeboden voor verwerking. De overige documenten zijn gerepareerd, maar niet automatisch aangeboden.",
                "Deels aangeboden");
        }
        else
        {
            _toast?.ShowWarning(
                requestedDocumentCount == 1
                    ? "Document gerepareerd, maar niet automatisch aangeboden voor verwerking."
                    : "De documenten zijn gerepareerd, maar niet automatisch aangeboden voor verwerking.",
                "Niet aangeboden");
        }
    }

    /// <summary>
    /// Same per-dossier grouping and failure behaviour as RecoverSelectedAsync: earlier groups stay
    /// deleted if a later one throws.
    /// </summary>
    public async Task DeleteSelectedAsync()
    {
        try
        {
            foreach (var group in _selectedDocuments.GroupBy(d => d.DossierId))
            {
                await DocumentService.DeleteDocuments(group.Select(d => d.DocumentId).ToList(), group.Key);
            }

            _toast?.ShowSuccess("Geselecteerde documenten verwijderd.", "Verwijderd");
            _selectedDocuments.Clear();
            await RefreshRequested.InvokeAsync();
        }
        catch (Exception ex)
        {
            _toast?.ShowError($"Verwijderen mislukt: {ex.Message}", "Fout");
        }
    }

    /// <summary>
    /// Requires the captured dialog reference. The document name is taken from the current page and
    /// is null if the document is not on it.
    /// </summary>
    private void ShowDocumentActivitiesDialog(int dossierId, Guid documentId)
    {
        if (_documentActivitiesDialog is null)
        {
            throw new InvalidOperationException("Ref to _documentActivitiesDialog is required!");
        }

        var document = Documents.FirstOrDefault(d => d.DocumentId == documentId);
        var name = document?.DocumentName;

        // The flag is set before loading so the next render passes IsVisible true to the dialog.
        _showDocumentActivitiesDialog = true;
        _documentActivitiesDialog.LoadActivities(documentId, dossierId, name);
    }

    /// <summary>
    /// Close callback; resetting the flag makes the next render pass IsVisible false.
    /// </summary>
    private void DocumentActivitiesDialogClosed() => _showDocumentActivitiesDialog = false;

    private static string GetIcon(string fileExtension) => DocumentIconHelper.GetIcon(fileExtension);

    /// <summary>
    /// Reprocessing is only offered for documents that have an error state, are in the Finalizing
    /// process state, and are Saved, Anonymized or ValidationReady (the API's rule). The row menu and the bulk action share
    /// this test.
    /// </summary>
    private static bool CanRecoverAndProcess(MonitorDocumentViewModel document) =>
        document.ErrorState.HasValue
        && document.ProcessState == DocumentState.Finalizing
        && document.State is DocumentState.Saved or DocumentState.Anonymized or DocumentState.ValidationReady;

    /// <summary>
    /// Built anew on each read with fresh EventCallbacks and current counts. SelectedDocuments
    /// passes the live list itself, so the action bar sees later changes.
    /// </summary>
    private IDictionary<string, object> ActionBarParameters => new Dictionary<string, object>
    {
        { nameof(MonitorTableActionBarBase.RecoverSelectedCallback), EventCallback.Factory.Create(this, RecoverSelectedAsync) },
        { nameof(MonitorTableActionBarBase.RecoverAndProcessSelectedCallback), EventCallback.Factory.Create(this, RecoverAndProcessSelectedAsync) },
        { nameof(MonitorTableActionBarBase.DeleteSelectedCallback), EventCallback.Factory.Create(this, DeleteSelectedAsync) },
        { nameof(MonitorTableActionBarBase.SelectedCount), _selectedDocuments.Count },
        { nameof(MonitorTableActionBarBase.PageNumber), PageNumber },
        { nameof(MonitorTableActionBarBase.TotalPages), TotalPages },
        { nameof(MonitorTableActionBarBase.TotalDocuments), TotalDocuments },
        { nameof(MonitorTableActionBarBase.PageSize), PageSize },
        { nameof(MonitorTableActionBarBase.ChangePageCallback), ChangePageCallback },
        { nameof(MonitorTableActionBarBase.ChangePageSizeCallback), ChangePageSizeCallback },
        { nameof(MonitorTableActionBarBase.Documents), Documents},
        { nameof(MonitorTableActionBarBase.SelectedDocuments), _selectedDocuments},
        { nameof(MonitorTableActionBarBase.PageSelected), _pageSelected },
    };

    /// <summary>
    /// Stores the list references as given, with no copy and no re-render; it must be called before
    /// a select-all so the query uses the current filters.
    /// </summary>
    public void SetFilterState(
        string? searchTerm,
        List<DocumentState>? selectedStates,
        List<Guid>? selectedVirtualTenants,
        List<Guid>? selectedIdPTenants,
        List<DocumentState>? selectedProcessStates,
        List<DocumentState>? selectedErrorStates)
    {
        _searchTerm = searchTerm;
        _selectedStates = selectedStates;
        _selectedVirtualTenants = selectedVirtualTenants;
        _selectedIdPTenants = selectedIdPTenants;
        _selectedProcessStates = selectedProcessStates;
        _selectedErrorStates = selectedErrorStates;
    }

    /// <summary>
    /// On check, queries the service with int.MaxValue and 0 as its first two arguments plus the
    /// stored filters. It replaces the selection with those results, so selection entries are
    /// objects separate from the page rows. The current page's flags are set separately.
    /// </summary>
    private async void CheckAllDocumentsFromActionBar(bool isChecked)
    {
        _allSelected = isChecked;

        if (isChecked)
        {
            var (docs, _) = await DocumentService.GetMonitorDocumentsAsync(
                int.MaxValue, 0, _searchTerm, _selectedStates, _selectedProcessStates, _selectedErrorStates, _selectedVirtualTenants, _selectedIdPTenants);

            _selectedDocuments.Clear();
            foreach (var doc in docs)
            {
                doc.IsSelected = true;
                _selectedDocuments.Add(doc);
            }

            foreach (var doc in Documents)
            {
                doc.IsSelected = true;
            }
        }
        else
        {
            foreach (var doc in Documents)
            {
                doc.IsSelected = false;
            }
            _selectedDocuments.Clear();
        }

        _pageSelected = isChecked;

        // Requests a render explicitly once the awaited query has finished, since nothing else in
        // this method triggers one.
        StateHasChanged();
    }

    /// <summary>
    /// Sequence numbers are fixed per source position for diffing. Helpers take a base number and
    /// use offsets up to +6, so gaps must leave room: AddMenuItem at 123 uses 123 to 129, and the
    /// next one starts at 131.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "table-wrapper");
        builder.AddAttribute(2, CssScope);
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "table-overlay-container collapse_seperate");
        builder.AddAttribute(5, CssScope);

        RenderFragment header = BuildHeader;
        // The row template receives an index/item tuple; only the item is used.
        RenderFragment<Tuple<int, MonitorDocumentViewModel>> rowTemplate = rowContext => rowBuilder => BuildRow(rowBuilder, rowContext.Item2);
        RenderFragment actionBar = BuildActionBar;

        builder.OpenComponent<Table<MonitorDocumentViewModel>>(6);
        builder.AddComponentParameter(7, "Items", Documents);
        builder.AddComponentParameter(8, "NoDataMessage", "Geen foutieve documenten gevonden...");
        builder.AddComponentParameter(9, "IsLoading", IsLoading);
        // The whole cross-page selection, not only the rows on this page.
        builder.AddComponentParameter(12, "SelectedItems", GetSelectedDocumentsForView());
        builder.AddComponentParameter(13, "TableHeader", header);
        builder.AddComponentParameter(34, "TableBody", rowTemplate);
        // The footer carries the TActionBar instance built by BuildActionBar.
        builder.AddComponentParameter(161, "TableFooter", actionBar);
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        // Rendered outside the table wrapper; the capture fills _toast once this render is
        // applied.
        builder.OpenComponent<RenviRo>(166);
        builder.AddComponentReferenceCapture(167, value => _toast = (RenviRo)value);
        builder.CloseComponent();

        // Always rendered and shown or hidden through IsVisible, so its reference is captured even
        // while it is closed.
        builder.OpenComponent<DocumentActivitiesDialog>(169);
        builder.AddComponentParameter(170, "IsVisible", _showDocumentActivitiesDialog);
        builder.AddComponentParameter(171, "CloseCallBack", EventCallback.Factory.Create(this, DocumentActivitiesDialogClosed));
        builder.AddComponentReferenceCapture(172, value => _documentActivitiesDialog = (DocumentActivitiesDialog)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// The header checkbox reflects _pageSelected. The remaining titles come from HeaderTitles as
    /// one raw markup block.
    /// </summary>
    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(14, "th");
        builder.AddAttribute(15, "scope", "col");
        builder.AddAttribute(16, CssScope);
        builder.OpenElement(17, "input");
        builder.AddAttribute(18, "class", "form-check-input");
        builder.AddAttribute(19, "type", "checkbox");
        builder.AddAttribute(20, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, CheckPageDocuments));
        builder.AddAttribute(21, "checked", _pageSelected);
        builder.AddAttribute(22, CssScope);
        builder.CloseElement();
        builder.CloseElement();

        // Titles are inserted as raw markup, so they must stay constant strings.
        builder.AddMarkupContent(24, string.Concat(HeaderTitles.Select(title => $"<th scope=\"col\" {CssScope}>{title}</th>")));
    }

    /// <summary>
    /// Each lambda below captures this row's doc, so menu clicks act on the row that was clicked.
    /// </summary>
    private void BuildRow(RenderTreeBuilder builder, MonitorDocumentViewModel doc)
    {
        builder.OpenElement(35, "td");
        builder.AddAttribute(36, CssScope);
        builder.OpenElement(37, "input");
        builder.AddAttribute(38, "class", "form-check-input");
        builder.AddAttribute(39, "type", "checkbox");
        builder.AddAttribute(40, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnRowCheckboxChanged(e, doc)));
        builder.AddAttribute(41, "checked", doc.IsSelected);
        builder.AddAttribute(42, CssScope);
        builder.CloseElement();
        builder.CloseElement();

        AddCell(builder, 44, doc.DossierId);
        AddCell(builder, 48, doc.DocumentNumber);

        builder.OpenElement(52, "td");
        builder.AddAttribute(53, CssScope);
        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "filename-wrapper");
        builder.AddAttribute(56, CssScope);
        // Attachments get a paperclip before the file icon.
        if (doc.IsAttachment)
        {
            builder.AddMarkupContent(57, $"<span class=\"tab-padding-10 bi bi-paperclip\" title=\"Bijlage\" {CssScope}></span>");
        }

        // Icon choice: no extension gives a generic file icon, msg or eml gives an envelope, and
        // anything else goes to DocumentIconHelper. Example: ".EML" trims to "EML", lowercases to
        // "eml" and gets the envelope.
        if (string.IsNullOrEmpty(doc.OriginalFileExtension))
        {
            builder.AddMarkupContent(58, $"<i class=\"evvivia-pr-5 evvivia-fs-18 bi bi-file-earmark\" {CssScope}></i>");
        }
        else if (MailExtensions.Contains(doc.OriginalFileExtension.Trim('.').ToLower()))
        {
            builder.AddMarkupContent(59, $"<i class=\"evvivia-pr-5 evvivia-fs-18 bi bi-envelope-at\" title=\"E-mail\" {CssScope}></i>");
        }
        else
        {
            builder.OpenElement(60, "i");
            builder.AddAttribute(61, "class", "evvivia-pr-5 evvivia-fs-18 bi " + GetIcon(doc.OriginalFileExtension ?? ""));
            builder.AddAttribute(62, CssScope);
            builder.CloseElement();
        }

        builder.OpenElement(63, "span");
        builder.AddAttribute(64, "class", "word-cut");
        builder.AddAttribute(65, "title", doc.DocumentName);
        builder.AddAttribute(66, CssScope);
        // AddContent renders the name as text, not markup, unlike the AddMarkupContent calls.
        builder.AddContent(67, doc.DocumentName);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(69, "td");
        builder.AddAttribute(70, CssScope);
        AddBadge(builder, 71, doc.State);
        builder.CloseElement();

        builder.OpenElement(76, "td");
        builder.AddAttribute(77, CssScope);
        // The cell stays empty when the document has no process state; the error state cell below
        // does the same.
        if (doc.ProcessState.HasValue)
        {
            AddBadge(builder, 78, doc.ProcessState.Value);
        }
        builder.CloseElement();

        builder.OpenElement(83, "td");
        builder.AddAttribute(84, CssScope);
        if (doc.ErrorState.HasValue)
        {
            AddBadge(builder, 85, doc.ErrorState.Value);
        }
        builder.CloseElement();

        AddCell(builder, 90, doc.ProcessId);
        AddCell(builder, 94, doc.IdPTenantName);
        AddCell(builder, 98, doc.VirtualTenantName);

        builder.OpenElement(102, "td");
        builder.AddAttribute(103, CssScope);
        builder.OpenElement(104, "div");
        builder.AddAttribute(105, "class", "filename-wrapper");
        builder.AddAttribute(106, CssScope);
        builder.OpenElement(107, "span");
        builder.AddAttribute(108, "class", "word-cut");
        builder.AddAttribute(109, "title", doc.SystemNote);
        builder.AddAttribute(110, CssScope);
        builder.AddContent(111, doc.SystemNote);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(113, "td");
        builder.AddAttribute(114, "class", "text-end");
        builder.AddAttribute(115, CssScope);
        builder.OpenElement(116, "div");
        builder.AddAttribute(117, "class", "dropdown");
        builder.AddAttribute(118, CssScope);
        // Opening and closing the menu is left to Bootstrap's data-bs-toggle; this component keeps
        // no open state.
        builder.AddMarkupContent(119, $"<button type=\"button\" class=\"btn btn-sm border-0 rounded-circle\" data-bs-toggle=\"dropdown\" aria-expanded=\"false\" {CssScope}><i class=\"bi-three-dots-vertical\" {CssScope}></i></button>");
        builder.OpenElement(120, "ul");
        builder.AddAttribute(121, "class", "dropdown-menu dropdown-menu-end");
        builder.AddAttribute(122, CssScope);

        AddMenuItem(builder, 123, "dropdown-item d-flex justify-content-between",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToDossier(doc.DossierId)), "Naar Dossier", "bi-arrow-right-square");
        AddMenuItem(builder, 131, "dropdown-item d-flex justify-content-between",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => RecoverSingle(doc)), "Repareer", "bi-tools");
        // Offered only when the same test as the bulk action passes, so the row menu and the
        // action bar agree.
        if (CanRecoverAndProcess(doc))
        {
            AddMenuItem(builder, 138, "dropdown-item d-flex justify-content-between",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => RecoverAndProcessSingle(doc)), "Repareer en Verwerk", "bi-wrench-adjustable");
        }
        AddMenuItem(builder, 145, "dropdown-item d-flex justify-content-between text-danger",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteSingle(doc)), "Verwijder", "bi-trash3");
        builder.AddMarkupContent(153, $"<li {CssScope}><hr class=\"dropdown-divider\" {CssScope}></li>");
        AddMenuItem(builder, 154, "dropdown-item d-flex justify-content-between",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowDocumentActivitiesDialog(doc.DossierId, doc.DocumentId)), "Historiek", "bi-hourglass-split");

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// DynamicComponent creates TActionBar and sets each dictionary entry as a parameter; the
    /// dictionary is rebuilt on every render.
    /// </summary>
    private void BuildActionBar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DynamicComponent>(162);
        builder.AddComponentParameter(163, "Type", typeof(TActionBar));
        builder.AddComponentParameter(164, "Parameters", ActionBarParameters);
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence to sequence+2; the value is rendered as text, and null gives an empty cell.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, int sequence, object? value)
    {
        builder.OpenElement(sequence, "td");
        builder.AddAttribute(sequence + 1, CssScope);
        builder.AddContent(sequence + 2, value);
        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence to sequence+3; colour and text come from the enum's color attribute and
    /// description.
    /// </summary>
    private static void AddBadge(RenderTreeBuilder builder, int sequence, Enum state)
    {
        builder.OpenComponent<BadgeComponent>(sequence);
        builder.AddComponentParameter(sequence + 1, "Type", "small");
        builder.AddComponentParameter(sequence + 2, "Colour", state.GetColorAttribute());
        builder.AddComponentParameter(sequence + 3, "Input", state.GetDescription());
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence to sequence+6. Label and icon go into raw markup, so callers pass only
    /// constant strings.
    /// </summary>
    private static void AddMenuItem(RenderTreeBuilder builder, int sequence, string cssClass, EventCallback<MouseEventArgs> onClick, string label, string icon)
    {
        builder.OpenElement(sequence, "li");
        builder.AddAttribute(sequence + 1, CssScope);
        builder.OpenElement(sequence + 2, "button");
        builder.AddAttribute(sequence + 3, "class", cssClass);
        builder.AddAttribute(sequence + 4, "onclick", onClick);
        builder.AddAttribute(sequence + 5, CssScope);
        builder.AddMarkupContent(sequence + 6, $"{label}<i class=\"{icon}\" {CssScope}></i>");
        builder.CloseElement();
        builder.CloseElement();
    }
}
