/*
 * Action bar above a dossier's document table that pages through the list, changes page size and
 * runs bulk actions on the selected documents: queueing them for anonymization, adding them to a
 * subset, exporting, and cut-and-paste reordering. Paging and moving are passed to the parent
 * through the callback parameters, while queueing and reordering call documentService directly.
 * Cut mode is a two-step flow: EnableCutMode captures the movable selection, and
 * UpdateDocumentsInBackend later sends the moves. When moved documents lose their parent, a
 * confirmation dialog is awaited through a TaskCompletionSource that OnWarningDialogResult
 * completes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Common.Toast;
using Brateria.DossierManager.Portal.Core.Constants;
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;
using Brateria.DossierManager.Portal.Core.Exceptions;
using Brateria.DossierManager.Portal.Core.Settings.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Brateria.DossierManager.Portal.Documents.Components;

public sealed partial class AllDocumentsTableActionBar : DocumentTableActionBarBase
{
	[Inject]
	private DialogService _dialogService { get; set; } = default!;

	/// <summary>
	/// Gets or sets the JSRuntime.
	/// </summary>
	[Inject]
	public required IJSRuntime JSRuntime { get; set; }

	/// <summary>
	/// Local cut flag. UpdateDocumentsInBackend combines it with the CutMode parameter, so a paste
	/// works whether cut mode was started here or by the parent.
	/// </summary>
	private bool _cutModeEnabled = false;

	/// <summary>
	/// When AllDocumentsSelected is true, this holds the documents excluded from the selection, not
	/// the selected ones, as SelectedCount shows.
	/// </summary>
	[Parameter, EditorRequired]
	public IReadOnlyCollection<DocumentListItemViewModel> Documents { get; set; } = default!;

	[Parameter]
	public EventCallback<bool> CutModeChanged { get; set; }

	[Parameter]
	public bool AllDocumentsSelected { get; set; } = false;

	private bool _isEditingPage { get; set; } = false;

	/// <summary>
	/// One-based page number typed by the user. It is converted back to zero-based before being
	/// sent to the parent.
	/// </summary>
	private int _inputPage;

	/// <summary>
	/// First order index given to moved top-level documents. When null, numbering starts at 0.
	/// </summary>
	[Parameter]
	public int? NewOrderIndex { get; set; }

	[Parameter]
	public string OrderByFieldName { get; set; } = string.Empty;

	[Parameter]
	public bool OrderAscending { get; set; } = false;

	[Parameter]
	public IReadOnlyCollection<DocumentListItemViewModel> CutDocuments { get; set; } = Array.Empty<DocumentListItemViewModel>();

	/// <summary>
	/// Movable documents captured by EnableCutMode. They are used instead of Documents when all
	/// documents are selected, and reset after every paste.
	/// </summary>
	private List<DocumentListItemViewModel> _cutDocuments = new();

	[Parameter, EditorRequired]
	public EventCallback<string> MoveDocumentsCallback { get; set; } = default!;

	/// <summary>
	/// Page to display
	/// </summary>
	[Parameter]
	public int PageNumber { get; set; }

	/// <summary>
	/// Total number of documents
	/// </summary>
	[Parameter]
	public int TotalDocuments { get; set; }

	/// <summary>
	/// Page size
	/// </summary>
	[Parameter]
	public int PageSize { get; set; }


	/// <summary>
	/// Builds a new list on each access.
	/// </summary>
	private static List<int> _pageSizes => new List<int> { 10, 20, 50, 100 };

	/// <summary>
	/// Total number of pages
	/// </summary>
	public int TotalPages => (Math.Max(TotalDocuments - 1, 0) / PageSize);


	/// <summary>
	/// Receives a zero-based page number as an invariant-culture string, "next", "previous" or
	/// "merge:{page}".
	/// </summary>
	[Parameter, EditorRequired]
	public EventCallback<string> ChangePageCallBack { get; set; } = default!;

	[Parameter, EditorRequired]
	public EventCallback<int> ChangePageSizeCallBack { get; set; } = default!;

	[Parameter]
	public bool CutMode { get; set; }

	[Inject]
	private ToastService _toastService { get; set; } = default!;

	[Parameter]
	public EventCallback ShowCreateExportDialogCallBack { get; set; } = default!;

	/// <summary>
	/// Example: 120 documents with all selected and 5 entries in Documents gives 115. Without
	/// select-all it is simply the Documents count.
	/// </summary>
	private int SelectedCount
		=> (AllDocumentsSelected)
		? TotalDocuments - (Documents?.Count ?? 0)
		: (Documents?.Count ?? 0);

	private bool AllReallyChecked => SelectedCount == TotalDocuments;

	protected override void OnInitialized()
	{
		_showWarningDialog = false;
		base.OnInitialized();
	}

	/// <summary>
	/// Keeps the warning dialog open across parent re-renders while a result is still awaited.
	/// Otherwise it is hidden.
	/// </summary>
	protected override void OnParametersSet()
	{
		if (_warningDialogResult == null)
		{
			_showWarningDialog = false;
		}
		base.OnParametersSet();
	}

	/// <summary>
	/// Enables edit modus of PageNumber
	/// </summary>
	private void EnablePageEdit()
	{
		// PageNumber is zero-based, so the editor shows it plus one.
		_inputPage = PageNumber + 1;
		_isEditingPage = true;
	}

	/// <summary>
	/// Triggers event on page size change.
	/// </summary>
	/// <param name="e">Arguments</param>
	private void OnPageSizeChanged(ChangeEventArgs e)
	{
		// Values that do not parse as integers are ignored.
		if (int.TryParse(e.Value?.ToString(), out int newSize))
		{
			ChangePageSizeCallBack.InvokeAsync(newSize);
		}
	}

	/// <summary>
	/// Submits the PageEdit
	/// </summary>
	private async Task SubmitPageEdit()
	{
		// TotalPages is the last zero-based page index. With 25 documents and page size 10 it is
		// 2, so inputs 1 to 3 are accepted.
		if (_inputPage > 0 && _inputPage <= TotalPages + 1)
		{
			if (ChangePageCallBack.HasDelegate)
			{
				await ChangePageCallBack.InvokeAsync((_inputPage - 1).ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
		}
		// Edit mode closes even when the input was out of range and nothing was sent.
		_isEditingPage = false;
	}

	/// <summary>
	/// Gos to page
	/// </summary>
	private async Task GoToPage(int page)
	{
		if (page > 0 && page <= TotalPages + 1)
		{
			if (ChangePageCallBack.HasDelegate)
			{
				await ChangePageCallBack.InvokeAsync((page - 1).ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
		}
		_isEditingPage = false;
	}

	/// <summary>
	/// PageEdit keydown event handler
	/// </summary>
	private async Task HandlePageInputKeyDown(KeyboardEventArgs e)
	{
		if (e.Key == "Enter")
		{
			await SubmitPageEdit();
		}
		else if (e.Key == "Escape")
		{
			_isEditingPage = false;
		}
	}

	private bool _showWarningDialog = false;
	private WarningConfirmationDialog? _warningDialog = default!;
	private TaskCompletionSource<bool>? _warningDialogResult = null;
	/// <summary>
	/// Returns false without showing anything when the dialog reference is missing. Otherwise it
	/// waits until OnWarningDialogResult completes the pending task.
	/// </summary>
	private async Task<bool> ShowWarningDialog(string title, string message, string? details = null)
	{
		if (_warningDialog == null)
		{
			Logger.LogWarning("Warning dialog reference is null, returning false");
			return false;
		}

		try
		{
			_warningDialogResult = new TaskCompletionSource<bool>();
			_warningDialog.SetData(title, message, details);
			_showWarningDialog = true;

			// Renders the dialog before waiting, so the user can see it and answer.
			await InvokeAsync(StateHasChanged);
			var result = await _warningDialogResult.Task;

			return result;
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, "Error showing warning dialog");
			_showWarningDialog = false;
			StateHasChanged();
			return false;
		}
	}

	/// <summary>
	/// Clearing the pending task afterwards lets OnParametersSet hide the dialog on later parameter
	/// updates.
	/// </summary>
	private void OnWarningDialogResult(bool result)
	{
		_showWarningDialog = false;
		_warningDialogResult?.SetResult(result);
		_warningDialogResult = null;
		StateHasChanged();
	}

	/// <summary>
	/// The dossier id is set on the shared DialogService only while the dialog loads the selected
	/// document ids, then cleared again. An empty selection opens nothing.
	/// </summary>
	private async Task ShowAddDocumentsToSubsetDialog()
	{
		if (_dialogService.AddDocumentsToSubsetDialog == null)
			throw new InvalidOperationException("Ref to AddDocumentsToSubsetDialog is required!");

		if (GetSelectedDocumentsCallBack == null)
			throw new InvalidOperationException("Function GetSelectedDocumentsCallBack is required!");

		// get doc ids selected documents
		var selectedDocuments = await GetSelectedDocumentsCallBack();
		if (!selectedDocuments.Any())
			return;

		_dialogService.DossierId = DossierId;
		_dialogService.AddDocumentsToSubset(true);

		await _dialogService.AddDocumentsToSubsetDialog.LoadDocuments(selectedDocuments.Select(x => x.DocumentId).ToList());

		_dialogService.DossierId = null;
		AllChecked = false;
	}

	private async Task ShowCreateExportDialog()
	{
		await ShowCreateExportDialogCallBack.InvokeAsync();
		AllChecked = false;
	}

	/// <summary>
	/// Next page
	/// </summary>
	private async Task NextPage()
	{
		if (ChangePageCallBack.HasDelegate)
		{
			await ChangePageCallBack.InvokeAsync("next");
		}
	}

	/// <summary>
	/// Previous page
	/// </summary>
	private async Task PreviousPage()
	{
		if (ChangePageCallBack.HasDelegate)
		{
			await ChangePageCallBack.InvokeAsync("previous");
		}
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		if (firstRender)
		{
			// Calls a page-level JavaScript function once, after the first render.
			await JSRuntime.InvokeVoidAsync("refreshTooltips");
		}
	}

	/// <summary>
	/// Only documents in state New that are not removed are queued. An all-invalid selection stops
	/// with a warning, while a mixed one warns and continues with the valid part.
	/// </summary>
	private async Task AnonymizeDocuments()
	{
		if (GetSelectedDocumentsCallBack == null)
			throw new InvalidOperationException("Function GetSelectedDocumentsCallBack is required!");

		if (RefreshDocumentsCallBack == null)
			throw new InvalidOperationException("Function RefreshDocumentsCallBack is required!");

		var documents = await GetSelectedDocumentsCallBack();
		if (documents.Count() == 0)
			return;

		var invalidDocumentStates = new List<DocumentState>
		{
			DocumentState.Processing,
			DocumentState.Removed,
			DocumentState.Queued,
		};

		if (documents.All(d => invalidDocumentStates.Contains(d.State) || d.IsRemoved))
		{
			Toast?.ShowWarning("LET OP! U kunt alleen documenten in de wachtrij zetten met de status 'Nieuw'. Geen van de geselecteerde documenten heeft deze status.", "Foutieve documentselectie");
			return;
		}

		if (documents.Any(d => invalidDocumentStates.Contains(d.State) || d.IsRemoved))
		{
			Toast?.ShowWarning("LET OP! U kunt alleen documenten in de wachtrij zetten met de status 'Nieuw'. Hierdoor worden niet alle door u geselecteerde documenten in de wachtrij geplaatst.", "Foutieve documentselectie");
		}

		LoadingDocuments = true;

		// This keeps only New documents, which is stricter than the invalid-state list used for
		// the warnings.
		var validDocuments = documents.Where(x => x.State == DocumentState.New && !x.IsRemoved).ToList();

		var total = validDocuments.Count;
		var processCounter = 0;
		SetProcess(processCounter, total);

		try
		{
			foreach (var document in validDocuments)
			{
				// Archive files are skipped without advancing processCounter, so the counter ends
				// below total when archives are selected.
				if (FileExtensionConstants.ArchiveFileTypes.Contains(document.OriginalFileExtension?.ToLowerInvariant()))
				{
					continue;
				}
				if (document.State == DocumentState.New && !document.IsRemoved)
				{
					await documentService.AnonymizeDocument(document.DocumentId, DossierId);
				}

				processCounter++;
				SetProcess(processCounter, total);
			}

			AllChecked = false;
		}
		catch (HttpRequestException ex)
		{
			// On 403 the user is sent back to the base URI without a document refresh. Every other
			// failure refreshes the list so it shows what was queued before the error.
			if (ex.StatusCode == System.Net.HttpStatusCode.Forbidden)
			{
				Toast?.ShowWarning("Er zijn mogelijk meerdere omgevingen actief. Sluit deze eerst en probeer het daarna opnieuw.", "Je kunt dit dossier nu niet openen. ");

				NavigationManager.NavigateTo(NavigationManager.BaseUri, false);
				LoadingDocuments = false;
				SetProcess(null, total);
				return;
			}
			Toast?.ShowError("Er is een fout opgetreden tijdens het plaatsen van documenten in de wachtrij.", "Er is een fout opgetreden.");
			LoadingDocuments = false;
			SetProcess(null, total);
			await RefreshDocumentsCallBack();
			return;
		}
		catch (Exception)
		{
			Toast?.ShowError("Er is een fout opgetreden tijdens het plaatsen van documenten in de wachtrij.", "Er is een fout opgetreden.");
			LoadingDocuments = false;
			SetProcess(null, total);
			await RefreshDocumentsCallBack();
			return;
		}


		SetProcess(null, total);
		await RefreshDocumentsCallBack();
		Toast?.ShowSuccess("Documenten in wachtrij geplaatst", "In wachtrij geplaatst");

		LoadingDocuments = false;
	}


	/// <summary>
	/// Only documents with CanMove are captured. If none qualify, cut mode stays off and the parent
	/// is not notified.
	/// </summary>
	private async Task EnableCutMode()
	{
		if (GetSelectedDocumentsCallBack == null)
			throw new InvalidOperationException("Function GetSelectedDocumentsCallBack is required!");

		var selectedDocuments = await GetSelectedDocumentsCallBack();
		var validDocuments = selectedDocuments.Where(doc => doc.CanMove).ToList();

		if (validDocuments.Count == 0)
			return;

		_cutModeEnabled = true;
		await CutModeChanged.InvokeAsync(_cutModeEnabled);
		_cutDocuments = validDocuments;
		StateHasChanged();
	}

	private async void DisableCutMode()
	{
		if (GetSelectedDocumentsCallBack == null)
			throw new InvalidOperationException("Function GetSelectedDocumentsCallBack is required!");

		// Leaving cut mode notifies the parent and reloads the list, discarding any pending cut.
		_cutModeEnabled = false;
		await CutModeChanged.InvokeAsync(_cutModeEnabled);
		await RefreshDocuments();
		StateHasChanged();
	}

	/// <summary>
	/// Pastes the cut or selected documents at NewOrderIndex. Children keep their parent only when
	/// the parent is moved with them; otherwise the user must confirm detaching them.
	/// </summary>
	private async Task UpdateDocumentsInBackend()
	{
		if (GetSelectedDocumentsCallBack == null)
			throw new InvalidOperationException("Function GetSelectedDocumentsCallBack is required!");

		// Read before the flag is reset on the next line, because the reset clears the
		// information.
		var cut = CutMode || _cutModeEnabled;
		_cutModeEnabled = false;
		await CutModeChanged.InvokeAsync(_cutModeEnabled);

		// In cut mode the moved set comes from Documents filtered by CanMove, not from the
		// selection callback; with all documents selected Documents holds the excluded ones, so
		// the stored cut list is used then.
		var selectedDocuments = (cut)
			? (AllDocumentsSelected ? _cutDocuments : (Documents ?? Array.Empty<DocumentListItemViewModel>())).Where(doc => doc.CanMove).ToList()
			: (await GetSelectedDocumentsCallBack()).ToList();
		_cutDocuments = new();

		if (selectedDocuments.Count == 0)
			return;

		// Distinct ids of parents that are referenced by moved documents but are not themselves
		// being moved.
		var parentIds = selectedDocuments
			.Where(x => x.ParentDocumentId.HasValue && !selectedDocuments.Any(d => d.DocumentId == x.ParentDocumentId))
			.Select(x => x.ParentDocumentId!.Value)
			.Distinct()
			.ToList();

		if (parentIds.Count > 0)
		{
			var zipParentIds = new HashSet<Guid>();
			foreach (var parentId in parentIds)
			{
				try
				{
					var parentDoc = await documentService.GetDocumentById(parentId);
					if (parentDoc is { OriginalFileExtension: { } ext } &&
						ext.Trim('.').ToLowerInvariant() == "zip")
					{
						zipParentIds.Add(parentId);
					}
				}
				catch (Exception ex)
				{
					// Failures to fetch a parent are only logged at debug level and do not stop
					// the move.
					if (Logger.IsEnabled(LogLevel.Debug))
					{
						Logger.LogDebug(ex, "Failed to fetch parent document {ParentId} for zip check", parentId);
					}
				}
			}

			var hasUnmovedParents = selectedDocuments.Any(x =>
				x.ParentDocumentId.HasValue &&
				!selectedDocuments.Any(d => d.DocumentId == x.ParentDocumentId));

			if (hasUnmovedParents)
			{
				var doMove = await ShowWarningDialog(
					"Documenten verplaatsen",
					"Sommige documenten hebben gerelateerde hoofddocumenten die niet zijn geselecteerd. Wilt u doorgaan met het verplaatsen?",
					"Als u doorgaat, worden de documenten losgekoppeld van hun hoofddocumenten.");

				// Cancelling reloads the list, undoing any visual reordering, and sends nothing.
				if (!doMove)
				{
					await RefreshDocuments();
					return;
				}
			}
			else
			{
				zipParentIds = null;
			}
		}

		// NewParentDocumentId is kept only when the parent is also being moved; otherwise it
		// becomes null and the document is moved to the top level.
		var list = selectedDocuments.Select(doc => new Brateria.Dossiers.Contracts.V1.Document.Command.DocumentMoveDetail
		{
			DocumentId = doc.DocumentId,
			NewParentDocumentId = selectedDocuments.Any(d => d.DocumentId == doc.ParentDocumentId) ? doc.ParentDocumentId : null,
			NewOrderIndex = NewOrderIndex ?? 0
		}).ToList();

		// Top-level documents get consecutive indexes, while children keep the base index. With
		// NewOrderIndex 4 and [A, child B of A, C], the result is A=4, B=4, C=5.
		int sequenceIndex = NewOrderIndex ?? 0;
		foreach (var detail in list)
		{
			if (!detail.NewParentDocumentId.HasValue)
			{
				detail.NewOrderIndex = sequenceIndex++;
			}
		}

		try
		{
			await documentService.UpdateDocumentOrder(list, DossierId);
			await RefreshDocuments();
			AllChecked = false;
			StateHasChanged();
		}
		catch (DownstreamApiException ex)
		{
			Logger.LogError(ex, "Failed to update document order for dossier {DossierId}", DossierId);
			_toastService?.OpenWarningToast("Er is al een bewerking actief. Probeer het over een paar seconden opnieuw.", "Bezig met verwerken");
		}
	}

	private async Task MoveDocumentsUp()
	{
		if (ChangePageCallBack.HasDelegate)
		{
			if (MoveDocumentsCallback.HasDelegate)
			{
				// Merges the first page (index 0) into the view before asking the parent to move
				// the documents up.
				await ChangePageCallBack.InvokeAsync($"merge:{0}");
				await MoveDocumentsCallback.InvokeAsync("up");
			}
		}
	}

	private async Task MoveDocumentsDown()
	{
		if (ChangePageCallBack.HasDelegate)
		{
			if (MoveDocumentsCallback.HasDelegate)
			{
				// TotalPages is the last zero-based page index, so 25 documents at page size 10
				// send "merge:2".
				var page = TotalPages;
				await ChangePageCallBack.InvokeAsync($"merge:{page}");
				await MoveDocumentsCallback.InvokeAsync("down");
			}
		}
	}
}
