/*
 * Renders the dossier's email list as a Blazor table by building the render tree by hand. It
 * produces a header with a select-all checkbox, one row per EmailViewModel with hierarchy
 * indentation, badges and a role-dependent action dropdown, and a footer action bar created
 * through DynamicComponent. Selection lives on the view models' IsSelected flags, which the
 * checkboxes, shift-click range selection, the export dialog and the action bar all read through
 * GetSelectedEmails. Row actions call the document and anonymize services, then ask the parent to
 * reload through RefreshEmails, which the shared DialogService event also triggers. The delete,
 * hard-delete and export dialogs are rendered once and driven through references captured during
 * rendering, so their Show methods work only after the first render.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.Core.Anonymize.Services;
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;
using Brateria.DossierManager.Portal.Core.Documents.Services;
using Brateria.DossierManager.Portal.Core.EmailCluster.ViewModels;
using Brateria.DossierManager.Portal.Core.Extensions;
using Brateria.DossierManager.Portal.Core.Files.Download;
using Brateria.DossierManager.Portal.Core.Settings.Services;
using Brateria.DossierManager.Portal.Core.Subsets.Services;
using Brateria.DossierManager.Portal.ComponentLibrary;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;
using Brateria.DossierManager.Portal.Documents.Components;
using Brateria.DossierManager.Portal.Exports.Components;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Common.Components.Loader;

namespace Brateria.DossierManager.Portal.EmailCluster.Components;

public class EmailTable : ComponentBase, IDisposable
{
	/// <summary>
	/// Bootstrap classes shared by every dropdown entry; callers append " text-danger" or "
	/// disabled" to it.
	/// </summary>
	private const string MenuItemClass = "dropdown-item d-flex justify-content-between";
	/// <summary>
	/// Passed as AuthorizeView Roles, which admits a user holding any one of these comma-separated
	/// roles; it gates every row's action menu in BuildRow.
	/// </summary>
	private const string DocumentRoles = "IsTenantAdministrator, IsTenantHandler, IsTenantCoordinator, IsGlobalAdmin, IsIdpTenantAdmin";
	/// <summary>
	/// Raw HTML for the three-dots button that Bootstrap's data-bs-toggle turns into the dropdown
	/// trigger; it is added with AddMarkupContent as one block.
	/// </summary>
	private const string DropdownToggleMarkup =
		"<button type=\"button\" class=\"btn btn-sm border-0 rounded-circle\" data-bs-toggle=\"dropdown\" aria-expanded=\"false\"><i class=\"bi-three-dots-vertical\"></i></button>";
	private const string ValidateMarkup = "Valideer<i class=\"bi-list-check\"></i>";
	private const string DeleteMarkup = "Verwijder<i class=\"bi-trash3\"></i>";

	/// <summary>
	/// Visibility flags for the two delete dialogs are null until a dialog is first shown, true
	/// after its Show method runs, and false once the dialog reports closing.
	/// </summary>
	private bool? _showConfirmHardDeleteDocumentsDialog = null;
	/// <summary>
	/// Set by AddComponentReferenceCapture in BuildRenderTree, so it is null until the first render
	/// has completed.
	/// </summary>
	private ConfirmHardDeleteDocumentsDialog? _confirmHardDeleteDocumentsDialog;
	private bool? _showConfirmDeleteDocumentsDialog = null;
	private ConfirmDeleteDocumentsDialog? _confirmDeleteDocumentsDialog;
	/// <summary>
	/// Also captured during rendering; OpenSelectionExportDialog throws while it is null.
	/// </summary>
	private SelectionExportDialogHost? _selectionExportDialogHost;

	/// <summary>
	/// Created once in the constructor so the action bar receives the same delegate instances on
	/// every render.
	/// </summary>
	private readonly Func<Task> _refreshEmailsFunction;
	private readonly Func<IReadOnlyCollection<EmailViewModel>> _getSelectedEmailsFunction;

	[Parameter, EditorRequired]
	public int DossierId { get; set; }

	[Parameter, EditorRequired] public IReadOnlyCollection<EmailViewModel> Emails { get; set; } = Array.Empty<EmailViewModel>();

	/// <summary>
	/// Smallest Level among Emails, recomputed on every read by scanning the whole collection;
	/// BuildRow subtracts it so the shallowest emails get no indentation. Min throws on an empty
	/// sequence, so it is read only while a row is being built.
	/// </summary>
	private int _globalHierarchyLevel => Emails.Min(x => x.Level);
	[Parameter]
	public bool ShowHierarchy { get; set; }

	[Parameter]
	public Guid? SubsetId { get; set; }

	[Inject] protected IDocumentService DocumentService { get; set; } = default!;
	[Inject] protected ISubsetService SubsetService { get; set; } = default!;
	[Inject] private SessionStorageService SessionStorageService { get; set; } = default!;
	[Inject] protected IAnonymizeService AnonymizeService { get; set; } = default!;
	[Inject] protected IJSRuntime JSRuntime { get; set; } = default!;
	[Inject] private DialogService _dialogService { get; set; } = default!;
	[Inject] protected NavigationManager NavigationManager { get; set; } = default!;
	[Inject] private ILogger<EmailTable> Logger { get; set; } = default!;

	/// <summary>
	/// Starts as the instance created in the constructor and is replaced by the rendered instance
	/// through the reference capture in BuildRenderTree.
	/// </summary>
	private RenviRo? _toast { get; set; }
	/// <summary>
	/// Whether any email chosen for deletion has children; set by the Show dialog methods and
	/// passed to the hard-delete dialog as HasChildren on the next render.
	/// </summary>
	private bool _hasChildren { get; set; } = false!;
	private bool _allEmailsSelected { get; set; } = false!;
	/// <summary>
	/// Anchor row for shift-click range selection; replaced on every checkbox change.
	/// </summary>
	private EmailViewModel? _lastEmailSelected { get; set; }
	/// <summary>
	/// Changed only by OnKeyDown and OnKeyUp, which are attached to the row checkboxes, so a Shift
	/// press counts only while a checkbox has focus.
	/// </summary>
	private bool _isShiftPressed { get; set; } = false;
	private bool _isProcessing { get; set; } = false;
	/// <summary>
	/// True for users in the IsGlobalAdmin or IsIdpTenantAdmin role; it lets them delete emails
	/// that are still queued or processing.
	/// </summary>
	private bool _isPrivileged { get; set; } = false;
	private int _totalProcessingDocs { get; set; } = 0;
	[Parameter, EditorRequired]
	public bool IsLoading { get; set; }
	[Inject] private LoaderService _loaderService { get; set; } = default!;
	[CascadingParameter] private Task<AuthenticationState> AuthenticationStateTask { get; set; } = default!;


	[Parameter, EditorRequired]
	public EventCallback RefreshEmailsCallBack { get; set; }

	[Parameter, EditorRequired]
	public EventCallback<(Guid documentId, bool withPredecessors)> SelectEmailsCallBack { get; set; }

	/// <summary>
	/// Caches the method delegates before any parameters are set; the toast assigned here is used
	/// until rendering captures the rendered RenviRo.
	/// </summary>
	public EmailTable()
	{
		_getSelectedEmailsFunction = GetSelectedEmails;
		_refreshEmailsFunction = RefreshEmails;
		_toast = new RenviRo();
	}

	/// <summary>
	/// The role check and event subscription run once, after the first render. Because
	/// _isPrivileged changes here without a re-render, it affects the menus from the next render
	/// on. Tooltips are re-initialised in JavaScript after every render that has rows, so badges
	/// added since the last call get their tooltips.
	/// </summary>
	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		if (firstRender)
		{
			var authState = await AuthenticationStateTask;
			var user = authState.User;

			_isPrivileged = user.IsInRole("IsGlobalAdmin") || user.IsInRole("IsIdpTenantAdmin");
			// Raising RefreshDossierAsync on the shared DialogService now reloads this table;
			// Dispose removes the handler so the service stops calling a disposed component.
			_dialogService.RefreshDossierAsync += RefreshEmails;
		}

		if (Emails.Count > 0)
		{
			await JSRuntime.InvokeVoidAsync("refreshTooltips");
		}
	}

	public void Dispose()
	{
		_dialogService.RefreshDossierAsync -= RefreshEmails;
	}

	/// <summary>
	/// Resets the header checkbox, then awaits the parent's reload; row actions, dialog submits and
	/// the DialogService event all go through here.
	/// </summary>
	private async Task RefreshEmails()
	{
		_allEmailsSelected = false;
		await RefreshEmailsCallBack.InvokeAsync();
	}

	/// <summary>
	/// Forwards to the parent; withPredecessors is true for the Gerelateerd item and false for
	/// Onderliggend.
	/// </summary>
	private async Task SelectEmail(Guid documentId, bool withPredecessors)
	{
		await SelectEmailsCallBack.InvokeAsync((documentId, withPredecessors));
	}

	/// <summary>
	/// Filters on IsSelected in the current Emails order and records the count in
	/// _totalProcessingDocs as a side effect. It is called on every render and by the action bar
	/// and export dialog, so the count reflects the latest call.
	/// </summary>
	private ReadOnlyCollection<EmailViewModel> GetSelectedEmails()
	{
		var emails = Emails.Where(d => d.IsSelected).ToList().AsReadOnly();
		_totalProcessingDocs = emails.Count;
		return emails;
	}

	/// <summary>
	/// Reloads only when recovery succeeds; a failure is logged and the table stays as it is.
	/// </summary>
	private async Task RecoverFaultyEmail(Guid documentId)
	{
		try
		{
			await DocumentService.RecoverFaultyDocument(new List<Guid> { documentId }, DossierId);
			await RefreshEmails();
		}
		catch (Exception e)
		{
			Logger.LogError("An error occurred while trying to recover a document: {Exception}", e);
		}
	}

	/// <summary>
	/// Only hides the dialog; it throws if the component reference was never captured.
	/// </summary>
	private void ConfirmDeleteDialogClosed()
	{
		if (_confirmDeleteDocumentsDialog == null)
		{
			throw new InvalidOperationException(
				$"Ref to {nameof(_showConfirmDeleteDocumentsDialog)} is required!");
		}

		_showConfirmDeleteDocumentsDialog = false;
	}

	private void ConfirmHardDeleteDialogClosed()
	{
		if (_confirmHardDeleteDocumentsDialog == null)
		{
			throw new InvalidOperationException(
				$"Ref to {nameof(_showConfirmDeleteDocumentsDialog)} is required!");
		}

		_showConfirmHardDeleteDocumentsDialog = false;
	}
	/// <summary>
	/// Copies the content into a fresh array through a record with-expression, wraps it in a
	/// MemoryStream and streams it to the JavaScript downloadFileFromStream function. Both using
	/// declarations dispose only after the JS call has returned.
	/// </summary>
	private async Task DownloadFile(Guid documentId, FileType fileType)
	{
		var file = await DocumentService.DownloadFile(documentId, fileType);
		var modifiedFile = file with { Content = file.Content.ToArray() };
		await using var tmpStream = new MemoryStream(modifiedFile.Content);
		using var streamRef = new DotNetStreamReference(tmpStream);
		await JSRuntime.InvokeVoidAsync("downloadFileFromStream", modifiedFile.FileName, streamRef);
	}

	/// <summary>
	/// Stores the current base-relative path in session storage under returnUrl before requesting
	/// the validation URL, so it is stored even when no URL comes back. When a URL is returned,
	/// navigation adds app=dossiermanager and the escaped absolute current URI as returnurl,
	/// without forcing a reload or replacing the history entry.
	/// </summary>
	private async Task GoToManualValidation(Guid documentId)
	{
		string returnUrl = NavigationManager.ToBaseRelativePath(NavigationManager.Uri);
		SessionStorageService.SetItem("returnUrl", returnUrl);

		var validateDocumentsResponse = await AnonymizeService.GetDocumentManualValidationUrlAsync(DossierId, documentId);
		if (validateDocumentsResponse.ManualValidationUrl != null)
		{
			var escapedUri = Uri.EscapeDataString(NavigationManager.Uri);
			NavigationManager.NavigateTo(validateDocumentsResponse.ManualValidationUrl?.ToString() + "?app=dossiermanager&returnurl=" + escapedUri, false, false);
		}
	}
	/// <summary>
	/// The refresh runs after the try block, so the table reloads whether anonymizing succeeded or
	/// failed and was logged.
	/// </summary>
	private async Task AnonymizeDocument(Guid documentId, int dossierId)
	{
		try
		{
			await DocumentService.AnonymizeDocument(documentId, dossierId);
		}
		catch (Exception e)
		{
			Logger.LogError("An error occurred while anonymizing a document: {Exception}", e);
		}

		await RefreshEmails();
	}

	/// <summary>
	/// Shows a success toast and reloads on success; any exception only shows an error toast, with
	/// no reload and no logging.
	/// </summary>
	private async Task RestoreEmail(IReadOnlyCollection<Guid> documentIds)
	{
		try
		{
			await DocumentService.RestoreDocuments(documentIds, DossierId);
			_toast?.ShowSuccess($"Het herstellen van het document is gelukt.", "Document herstellen gelukt.");
			await RefreshEmails();
		}
		catch (Exception)
		{
			_toast?.ShowError($"Het herstellen van het document is mislukt. Probeer het nog eens.", "Document herstellen mislukt");
		}
	}

	/// <summary>
	/// Needs the dialog reference captured at render time. It computes _hasChildren from the emails
	/// whose ids are in documentIds, hands everything to the dialog through SetData and then turns
	/// visibility on. It returns a completed task because nothing is awaited.
	/// </summary>
	private Task ShowConfirmDeleteDialog(IReadOnlyCollection<Guid> documentIds, int dossierId, Guid? subsetId = null, bool allDocumentsCanBeDeleted = true)
	{
		if (_confirmDeleteDocumentsDialog == null)
		{
			throw new InvalidOperationException("Ref to _ConfirmDeleteDocumentsDialog is required!");
		}
		// Example: for ids {A, B} where only B has children the result is true; ids that match no
		// email in Emails give false.
		_hasChildren = Emails.Where(x => documentIds.Contains(x.DocumentId)).Any(y => y.HasChildren);
		_confirmDeleteDocumentsDialog.SetData(documentIds, dossierId, subsetId, allDocumentsCanBeDeleted, _hasChildren);
		_showConfirmDeleteDocumentsDialog = true;

		return Task.CompletedTask;
	}

	/// <summary>
	/// Takes the same steps as ShowConfirmDeleteDialog, but _hasChildren reaches this dialog
	/// through the HasChildren parameter on the next render rather than through SetData.
	/// </summary>
	private Task ShowConfirmHardDeleteDialog(List<Guid> documentIds, int dossierId, Guid? subsetId = null)
	{
		if (_confirmHardDeleteDocumentsDialog == null)
		{
			throw new InvalidOperationException("Ref to _ConfirmDeleteDocumentsDialog is required!");
		}
		_hasChildren = Emails.Where(x => documentIds.Contains(x.DocumentId)).Any(y => y.HasChildren);
		_confirmHardDeleteDocumentsDialog.SetData(documentIds, dossierId, subsetId);
		_showConfirmHardDeleteDocumentsDialog = true;

		return Task.CompletedTask;
	}

	/// <summary>
	/// The returned task is discarded; it is already complete because ShowConfirmDeleteDialog
	/// awaits nothing.
	/// </summary>
	private void DeleteDocuments(IEnumerable<Guid> documentIds, bool allDocumentsCanBeDeleted)
	{
		ShowConfirmDeleteDialog(documentIds.ToList(), DossierId, SubsetId, allDocumentsCanBeDeleted);
	}

	private void HardDeleteDocuments(IEnumerable<Guid> documentIds)
	{
		ShowConfirmHardDeleteDialog(documentIds.ToList(), DossierId, SubsetId);
	}

	/// <summary>
	/// Built anew on each access, so BuildActionBar hands DynamicComponent a fresh dictionary with
	/// new EventCallbacks on each render. IsGraph is fixed to false for this table.
	/// </summary>
	private IDictionary<string, object?> ActionBarParameters => new Dictionary<string, object?>
	{
		{ nameof(EmailTableActionBar.DossierId), DossierId },
		{ nameof(EmailTableActionBar.RefreshEmailsCallBack), _refreshEmailsFunction },
		{ nameof(EmailTableActionBar.GetSelectedEmailsCallBack), _getSelectedEmailsFunction},
		{ nameof(EmailTableActionBar.Emails), Emails },
		{ nameof(EmailTableActionBar.IsGraph), false},
		{ nameof(EmailTableActionBar.ShowCreateExportDialogCallBack), EventCallback.Factory.Create(this, OpenSelectionExportDialog) },
		{ nameof(EmailTableActionBar.Toast), _toast },
		{ nameof(EmailTableActionBar.RemoveDocumentsCallback), EventCallback.Factory.Create<(IEnumerable<Guid> documentIds, bool allDocumentsCanBeDeleted)>(this, args =>
			{
				DeleteDocuments(args.documentIds, args.allDocumentsCanBeDeleted);
			})},
		{ nameof(EmailTableActionBar.HardDeleteDocumentsCallback), EventCallback.Factory.Create<IEnumerable<Guid>>(this, HardDeleteDocuments)}
	};

	/// <summary>
	/// Throws when the change event carries no boolean. Otherwise it sets the header flag and every
	/// email's IsSelected to the checkbox value, then re-renders so the row checkboxes follow.
	/// </summary>
	private void CheckAllEmails(ChangeEventArgs e)
	{
		var isChecked = e.Value as bool?;

		if (!isChecked.HasValue)
		{
			throw new InvalidOperationException("isChecked cannot be empty");
		}

		_allEmailsSelected = isChecked.Value;
		foreach (var item in Emails)
		{
			item.IsSelected = isChecked ?? false;
		}
		StateHasChanged();
	}

	/// <summary>
	/// Reads the selection again through GetSelectedEmails and does nothing when no email is
	/// selected. Otherwise it passes the selected document ids to the captured export dialog host.
	/// </summary>
	private Task OpenSelectionExportDialog()
	{
		if (_selectionExportDialogHost == null)
		{
			throw new InvalidOperationException($"Ref to {nameof(SelectionExportDialogHost)} is required!");
		}

		var selectedEmails = GetSelectedEmails();
		if (selectedEmails.Count == 0)
		{
			return Task.CompletedTask;
		}

		var documentIds = selectedEmails.Select(email => email.DocumentId).ToList();
		return _selectionExportDialogHost.OpenAsync(DossierId, documentIds);
	}

	/// <summary>
	/// A null value counts as unchecked. With Shift held and an earlier anchor, every row between
	/// the anchor and this row, both included, takes this row's new checked state; otherwise only
	/// this row changes. The clicked row then becomes the new anchor.
	/// </summary>
	private void OnCheckboxChanged(ChangeEventArgs e, EmailViewModel selectedRow)
	{
		var isChecked = (bool?)e.Value ?? false;
		if (_isShiftPressed && _lastEmailSelected != null)
		{
			// Get all documents in range
			var selectedDocuments = GetDocumentsInRange(_lastEmailSelected, selectedRow);
			foreach (var document in selectedDocuments)
			{
				document.IsSelected = isChecked;
			}
		}
		else
		{
			selectedRow.IsSelected = isChecked;
		}
		_lastEmailSelected = selectedRow;
	}

	/// <summary>
	/// Works on Emails in its current order. Example: an anchor at index 5 and a clicked row at
	/// index 2 are swapped to 2 and 5, then Skip(2).Take(4) returns the rows at indexes 2, 3, 4 and
	/// 5. Distinct drops repeated references to the same view model.
	/// </summary>
	private List<EmailViewModel> GetDocumentsInRange(EmailViewModel startRow, EmailViewModel endRow)
	{
		//Within in the current page
		List<EmailViewModel> rowData = Emails.ToList();

		int startIndex = rowData.IndexOf(startRow);
		int endIndex = rowData.IndexOf(endRow);

		if (startIndex > endIndex)
		{
			(startIndex, endIndex) = (endIndex, startIndex);
		}

		var outputData = rowData.Skip(startIndex).Take(endIndex - startIndex + 1).ToList();

		List<EmailViewModel> newRowData = new List<EmailViewModel>();
		foreach (var item in outputData)
		{
			newRowData.Add(item);
		}

		return newRowData.Distinct().ToList();
	}

	void OnKeyDown(KeyboardEventArgs e)
	{
		if (e.Key == "Shift")
		{
			_isShiftPressed = true;
		}
	}

	void OnKeyUp(KeyboardEventArgs e)
	{
		if (e.Key == "Shift")
		{
			_isShiftPressed = false;
		}
	}

	/// <summary>
	/// The validate menu items are enabled only for ValidationReady.
	/// </summary>
	private static bool IsAwaitingValidation(DocumentState state)
	{
		return state == DocumentState.ValidationReady;
	}

	/// <summary>
	/// Queued and Processing count as in progress; BuildDocumentMenu disables delete for them
	/// unless the user is privileged.
	/// </summary>
	private static bool IsBeingProcessed(DocumentState state)
	{
		return state == DocumentState.Queued
			|| state == DocumentState.Processing;
	}

	/// <summary>
	/// Sequence numbers are fixed literals because the diffing algorithm expects the same number at
	/// the same source position across renders. The dialogs and the export host are rendered after
	/// the table on every render, so their references exist for the menu and action-bar handlers.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<Brateria.DossierManager.Portal.Common.Components.Table.Table<EmailViewModel>>(0);
		// Items gets a new list snapshot on each render, and SelectedItems is recomputed from the
		// IsSelected flags each time.
		builder.AddComponentParameter(1, "Items", Emails.ToList());
		builder.AddComponentParameter(2, "NoDataMessage", "Nog geen documenten aanwezig...");
		builder.AddComponentParameter(3, "IsLoading", IsLoading);
		builder.AddComponentParameter(6, "SelectedItems", GetSelectedEmails());
		builder.AddComponentParameter(7, "TableHeader", (RenderFragment)BuildTableHeader);
		// The table supplies each row as a tuple of its index and view model; BuildRow uses the
		// index for the displayed row number.
		builder.AddComponentParameter(8, "TableBody",
			(RenderFragment<Tuple<int, EmailViewModel>>)(rowContext => rowBuilder => BuildRow(rowBuilder, rowContext.Item1, rowContext.Item2)));
		builder.AddComponentParameter(9, "TableFooter", (RenderFragment)BuildActionBar);
		builder.CloseComponent();

		builder.OpenComponent<RenviRo>(10);
		// Replaces the constructor's RenviRo with the rendered instance so toasts go through the
		// component on the page.
		builder.AddComponentReferenceCapture(11, value => _toast = (RenviRo)value);
		builder.CloseComponent();

		builder.OpenComponent<ConfirmDeleteDocumentsDialog>(12);
		builder.AddComponentParameter(13, "IsVisible", _showConfirmDeleteDocumentsDialog);
		builder.AddComponentParameter(14, "CloseCallBack", EventCallback.Factory.Create(this, ConfirmDeleteDialogClosed));
		builder.AddComponentParameter(15, "OnSubmitCallBack", EventCallback.Factory.Create(this, RefreshEmails));
		builder.AddComponentReferenceCapture(16, value => _confirmDeleteDocumentsDialog = (ConfirmDeleteDocumentsDialog)value);
		builder.CloseComponent();

		builder.OpenComponent<ConfirmHardDeleteDocumentsDialog>(17);
		// Carries the value computed in ShowConfirmHardDeleteDialog; the plain delete dialog
		// receives it through SetData instead.
		builder.AddComponentParameter(18, "HasChildren", _hasChildren);
		builder.AddComponentParameter(19, "IsVisible", _showConfirmHardDeleteDocumentsDialog);
		builder.AddComponentParameter(20, "CloseCallBack", EventCallback.Factory.Create(this, ConfirmHardDeleteDialogClosed));
		builder.AddComponentParameter(21, "OnSubmitCallBack", EventCallback.Factory.Create(this, RefreshEmails));
		builder.AddComponentReferenceCapture(22, value => _confirmHardDeleteDocumentsDialog = (ConfirmHardDeleteDocumentsDialog)value);
		builder.CloseComponent();

		builder.OpenComponent<SelectionExportDialogHost>(23);
		builder.AddComponentReferenceCapture(24, value => _selectionExportDialogHost = (SelectionExportDialogHost)value);
		builder.CloseComponent();
	}

	/// <summary>
	/// The header checkbox shows _allEmailsSelected, which only CheckAllEmails and RefreshEmails
	/// change.
	/// </summary>
	private void BuildTableHeader(RenderTreeBuilder builder)
	{
		builder.OpenElement(30, "th");
		builder.AddAttribute(31, "scope", "col");
		builder.OpenElement(32, "input");
		builder.AddAttribute(33, "type", "checkbox");
		builder.AddAttribute(34, "class", "form-check-input");
		builder.AddAttribute(35, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, CheckAllEmails));
		builder.AddAttribute(36, "checked", _allEmailsSelected);
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(37, "<th scope=\"col\">Doc nr</th>");
		builder.AddMarkupContent(38, "<th class=\"evvivia-cursor-pointer\" scope=\"col\"><span>Bestand</span></th>");
		builder.AddMarkupContent(39, "<th class=\"evvivia-cursor-pointer\" scope=\"col\"><span>Verzenddatum</span></th>");
		builder.AddMarkupContent(40, "<th scope=\"col\">Subset</th>");
		builder.AddMarkupContent(41, "<th scope=\"col\">Id</th>");
		builder.AddMarkupContent(42, "<th scope=\"col\">Status</th><th></th>");
	}

	/// <summary>
	/// Renders EmailTableActionBar through DynamicComponent with the parameter dictionary from
	/// ActionBarParameters.
	/// </summary>
	private void BuildActionBar(RenderTreeBuilder builder)
	{
		builder.OpenComponent<DynamicComponent>(50);
		builder.AddComponentParameter(51, "Type", typeof(EmailTableActionBar));
		builder.AddComponentParameter(52, "Parameters", ActionBarParameters);
		builder.CloseComponent();
	}

	/// <summary>
	/// Emits eight cells in header order, with the action menu in the final, unlabelled column.
	/// Removed rows are dimmed through cellClass, and their file name is struck through.
	/// </summary>
	private void BuildRow(RenderTreeBuilder builder, int index, EmailViewModel email)
	{
		var cellClass = email.IsRemoved ? "evvivia-opacity-50" : "";

		builder.OpenElement(100, "td");
		builder.OpenElement(101, "input");
		builder.AddAttribute(102, "class", "form-check-input");
		builder.AddAttribute(103, "type", "checkbox");
		builder.AddAttribute(104, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnCheckboxChanged(e, email)));
		builder.AddAttribute(105, "checked", email.IsSelected);
		builder.AddAttribute(106, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
		builder.AddAttribute(107, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyUp));
		builder.CloseElement();
		builder.CloseElement();

		builder.OpenElement(110, "td");
		builder.AddAttribute(111, "class", cellClass);
		builder.AddContent(112, index + 1);
		builder.CloseElement();

		builder.OpenElement(120, "td");
		builder.AddAttribute(121, "class", cellClass);
		if (ShowHierarchy)
		{
			// Example: with levels 1 to 3 present, an email at level 3 has depth 2 and gets one
			// 30-padding spacer followed by one arrow span; an email at level 1 gets none.
			var depth = email.Level - _globalHierarchyLevel;
			for (var level = 0; level < depth; level++)
			{
				if (level < depth - 1)
				{
					builder.AddMarkupContent(122, "<span class=\"tab-padding-30\"></span>");
				}
				else
				{
					builder.AddMarkupContent(123, "<span class=\"tab-padding-10 bi bi-arrow-return-right\"></span>");
				}
			}
		}
		builder.OpenElement(124, "span");
		builder.AddAttribute(125, "class", email.IsRemoved ? "text-decoration-line-through" : "");
		builder.AddContent(126, email.FileName);
		builder.CloseElement();
		// A badge appears only for two or more copies; its tooltip attributes are activated by the
		// refreshTooltips call in OnAfterRenderAsync.
		if (email.DuplicateCount > 1)
		{
			builder.OpenElement(127, "span");
			builder.AddAttribute(128, "class", "ms-1 duplicate-count-badge tooltip-target");
			builder.AddAttribute(129, "data-bs-toggle", "tooltip");
			builder.AddAttribute(130, "data-bs-title", $"{email.DuplicateCount} identieke e-mails (zelfde messageID)");
			builder.AddContent(131, email.DuplicateCount);
			builder.CloseElement();
		}
		builder.CloseElement();

		builder.OpenElement(140, "td");
		builder.AddAttribute(141, "class", cellClass);
		// A null TimeStamp renders an empty cell; the invariant culture keeps the two-digit
		// day-month-year format independent of the server culture.
		builder.AddContent(142, email.TimeStamp?.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture));
		builder.CloseElement();

		builder.OpenElement(150, "td");
		builder.AddAttribute(151, "class", cellClass);
		// A null SubsetNames leaves the cell empty; each name gets a small blue badge followed by
		// a non-breaking space.
		if (email.SubsetNames != null)
		{
			foreach (var subsetName in email.SubsetNames)
			{
				builder.OpenComponent<BadgeComponent>(152);
				builder.AddComponentParameter(153, "Colour", "blue");
				builder.AddComponentParameter(154, "Type", "small");
				builder.AddComponentParameter(155, "Input", subsetName);
				builder.CloseComponent();
				builder.AddMarkupContent(156, "<span>&nbsp;</span>");
			}
		}
		builder.CloseElement();

		builder.OpenElement(160, "td");
		builder.AddAttribute(161, "class", cellClass);
		builder.OpenElement(162, "span");
		builder.AddContent(163, email.DossierDocumentNumber);
		builder.CloseElement();
		builder.CloseElement();

		builder.OpenElement(170, "td");
		builder.AddAttribute(171, "class", cellClass);
		// Error and Failure badges sit inside a tooltip-target span; other states render the badge
		// directly.
		if (email.State == DocumentState.Error || email.State == DocumentState.Failure)
		{
			builder.OpenElement(172, "span");
			builder.AddAttribute(173, "class", "tooltip-target");
			BuildStateBadge(builder, email.State);
			builder.CloseElement();
		}
		else
		{
			BuildStateBadge(builder, email.State);
		}
		builder.CloseElement();

		// Faulty rows get repair and delete, removed rows get the restore options, and every other
		// row gets the full menu for DocumentRoles users or only the validate item otherwise.
		builder.OpenElement(180, "td");
		// A removed Failure or Error row falls through to the removed menu.
		if (!email.IsRemoved && (email.State == DocumentState.Failure || email.State == DocumentState.Error))
		{
			builder.OpenComponent<AuthorizeView>(181);
			builder.AddComponentParameter(182, "Roles", DocumentRoles);
			builder.AddComponentParameter(183, "ChildContent",
				(RenderFragment<AuthenticationState>)(_ => menuBuilder => BuildFaultyMenu(menuBuilder, email)));
			builder.CloseComponent();
		}
		else if (email.IsRemoved)
		{
			builder.OpenComponent<AuthorizeView>(184);
			builder.AddComponentParameter(185, "Roles", DocumentRoles);
			builder.AddComponentParameter(186, "ChildContent",
				(RenderFragment<AuthenticationState>)(_ => menuBuilder => BuildRemovedMenu(menuBuilder, email)));
			builder.CloseComponent();
		}
		else
		{
			builder.OpenComponent<AuthorizeView>(187);
			builder.AddComponentParameter(188, "Roles", DocumentRoles);
			builder.AddComponentParameter(189, "Authorized",
				(RenderFragment<AuthenticationState>)(_ => menuBuilder => BuildDocumentMenu(menuBuilder, email)));
			builder.AddComponentParameter(190, "NotAuthorized",
				(RenderFragment<AuthenticationState>)(_ => menuBuilder => BuildValidationMenu(menuBuilder, email)));
			builder.CloseComponent();
		}
		builder.CloseElement();
	}

	/// <summary>
	/// Both the colour and the label come from extension methods on DocumentState.
	/// </summary>
	private static void BuildStateBadge(RenderTreeBuilder builder, DocumentState state)
	{
		builder.OpenComponent<BadgeComponent>(195);
		builder.AddComponentParameter(196, "Type", "small");
		builder.AddComponentParameter(197, "Colour", state.GetColorAttribute());
		builder.AddComponentParameter(198, "Input", state.GetDescription());
		builder.CloseComponent();
	}

	/// <summary>
	/// Two role gates stack here. The outer AuthorizeView in BuildRow admits DocumentRoles, but the
	/// toggle and items render only for IsGlobalAdmin or IsIdpTenantAdmin, so other roles get an
	/// empty dropdown container.
	/// </summary>
	private void BuildFaultyMenu(RenderTreeBuilder builder, EmailViewModel email)
	{
		builder.OpenElement(200, "div");
		builder.AddAttribute(201, "class", "dropdown position_initial");
		builder.OpenComponent<AuthorizeView>(202);
		builder.AddComponentParameter(203, "Roles", "IsGlobalAdmin, IsIdpTenantAdmin");
		builder.AddComponentParameter(204, "ChildContent", (RenderFragment<AuthenticationState>)(_ => innerBuilder =>
		{
			innerBuilder.AddMarkupContent(205, DropdownToggleMarkup);
			innerBuilder.OpenElement(206, "ul");
			innerBuilder.AddAttribute(207, "class", "dropdown-menu");
			BuildMenuItem(innerBuilder, MenuItemClass, "Repareer<i class=\"bi-tools\"></i>",
				() => RecoverFaultyEmail(email.DocumentId));
			BuildMenuItem(innerBuilder, MenuItemClass + " text-danger", DeleteMarkup,
				() => ShowConfirmDeleteDialog(new List<Guid> { email.DocumentId }, DossierId));
			innerBuilder.CloseElement();
		}));
		builder.CloseComponent();
		builder.CloseElement();
	}

	/// <summary>
	/// Validate appears only when the state before removal was ValidationReady. Restore is offered
	/// to every DocumentRoles user, and permanent deletion only to IsTenantAdministrator or
	/// IsTenantCoordinator.
	/// </summary>
	private void BuildRemovedMenu(RenderTreeBuilder builder, EmailViewModel email)
	{
		builder.OpenElement(220, "div");
		builder.AddAttribute(221, "class", "dropdown position_initial");
		builder.AddMarkupContent(222, DropdownToggleMarkup);
		builder.OpenElement(223, "ul");
		builder.AddAttribute(224, "class", "dropdown-menu");
		if (IsAwaitingValidation(email.OriginalState))
		{
			BuildMenuItem(builder, MenuItemClass, ValidateMarkup, () => GoToManualValidation(email.DocumentId));
		}
		BuildMenuItem(builder, MenuItemClass, "Herstellen<i class=\"bi-arrow-counterclockwise\"></i>",
			() => RestoreEmail(new List<Guid> { email.DocumentId }));
		builder.OpenComponent<AuthorizeView>(225);
		builder.AddComponentParameter(226, "Roles", "IsTenantAdministrator, IsTenantCoordinator");
		builder.AddComponentParameter(227, "ChildContent", (RenderFragment<AuthenticationState>)(_ => innerBuilder =>
			BuildMenuItem(innerBuilder, MenuItemClass + " text-danger", "Definitief verwijderen",
				() => ShowConfirmHardDeleteDialog(new List<Guid> { email.DocumentId }, DossierId))));
		builder.CloseComponent();
		builder.CloseElement();
		builder.CloseElement();
	}

	/// <summary>
	/// Download and validate are open to all DocumentRoles users, with validate enabled only for
	/// ValidationReady. Delete renders only for the three tenant roles and is disabled for queued
	/// or processing emails unless _isPrivileged is set. Gerelateerd and Onderliggend share one
	/// list item and pass true and false, respectively, to SelectEmail.
	/// </summary>
	private void BuildDocumentMenu(RenderTreeBuilder builder, EmailViewModel email)
	{
		builder.OpenElement(240, "div");
		builder.AddAttribute(241, "class", "dropdown position_initial");
		builder.AddMarkupContent(242, DropdownToggleMarkup);
		builder.OpenElement(243, "ul");
		builder.AddAttribute(244, "class", "dropdown-menu");
		builder.AddMarkupContent(245, "<li><h6 class=\"dropdown-header\">Download</h6></li>");
		BuildMenuItem(builder, MenuItemClass, "Origineel <i class=\"bi-file-earmark-arrow-down ms-2\"></i>",
			() => DownloadFile(email.DocumentId, FileType.Original));
		builder.AddMarkupContent(246, "<li><hr class=\"dropdown-divider\"></li>");
		BuildMenuItem(builder, MenuItemClass + " " + "disabled",
			"Anonimiseer<i class=\"bi-play\"></i>", () => AnonymizeDocument(email.DocumentId, DossierId));
		BuildMenuItem(builder, MenuItemClass + " " + (IsAwaitingValidation(email.State) ? string.Empty : "disabled"),
			ValidateMarkup, () => GoToManualValidation(email.DocumentId));
		builder.OpenComponent<AuthorizeView>(247);
		builder.AddComponentParameter(248, "Roles", "IsTenantAdministrator, IsTenantHandler, IsTenantCoordinator");
		builder.AddComponentParameter(249, "ChildContent", (RenderFragment<AuthenticationState>)(_ => innerBuilder =>
			BuildMenuItem(innerBuilder, MenuItemClass + " " + (IsBeingProcessed(email.State) && !_isPrivileged ? "disabled" : "text-danger"),
				DeleteMarkup, () => ShowConfirmDeleteDialog(new List<Guid> { email.DocumentId }, DossierId))));
		builder.CloseComponent();
		builder.OpenElement(250, "li");
		BuildMenuButton(builder, MenuItemClass, "Gerelateerd<i class=\"bi-link\"></i>", () => SelectEmail(email.DocumentId, true));
		BuildMenuButton(builder, MenuItemClass, "Onderliggend<i class=\"bi-diagram-2\"></i>", () => SelectEmail(email.DocumentId, false));
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
	}

	/// <summary>
	/// Shown to users outside DocumentRoles; it holds only the validate item, which is enabled for
	/// ValidationReady.
	/// </summary>
	private void BuildValidationMenu(RenderTreeBuilder builder, EmailViewModel email)
	{
		builder.OpenElement(260, "div");
		builder.AddAttribute(261, "class", "dropdown position_initial");
		builder.AddMarkupContent(262, DropdownToggleMarkup);
		builder.OpenElement(263, "ul");
		builder.AddAttribute(264, "class", "dropdown-menu");
		BuildMenuItem(builder, MenuItemClass + " " + (IsAwaitingValidation(email.State) ? string.Empty : "disabled"),
			ValidateMarkup, () => GoToManualValidation(email.DocumentId));
		builder.CloseElement();
		builder.CloseElement();
	}

	/// <summary>
	/// Wraps a single button in its own li; content is added as raw markup, so labels can embed
	/// icon elements.
	/// </summary>
	private void BuildMenuItem(RenderTreeBuilder builder, string cssClass, string content, Func<Task> onClick)
	{
		builder.OpenElement(400, "li");
		BuildMenuButton(builder, cssClass, content, onClick);
		builder.CloseElement();
	}

	/// <summary>
	/// The Bootstrap disabled class blocks clicks through CSS, while the onclick handler stays
	/// attached. EventCallback awaits the Func and re-renders this component afterwards.
	/// </summary>
	private void BuildMenuButton(RenderTreeBuilder builder, string cssClass, string content, Func<Task> onClick)
	{
		builder.OpenElement(410, "button");
		builder.AddAttribute(411, "class", cssClass);
		builder.AddAttribute(412, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
		builder.AddMarkupContent(413, content);
		builder.CloseElement();
	}
}
