/*
 * Runs a Blazor document table that selects rows (with Shift for ranges), opens PDF previews,
 * locks and unlocks documents, opens activity and structure dialogs, and numbers rows across
 * pages. Shift state from the key handlers decides whether a checkbox change selects one row or a
 * range, and SelectDocuments keeps each row's IsSelected in step with _selectedDocuments. A
 * preview sets _pauseRefresh until CloseDocumentPreview clears it. Dispose cancels and releases
 * the timer, token source and JS reference, and unsubscribes from the dialog service.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;
using Brateria.DossierManager.Portal.Core.Files.Download;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Brateria.DossierManager.Portal.Documents.Components
{
	public partial class DocumentTable<TActionBar> : ComponentBase, IDisposable where TActionBar : DocumentTableActionBarBase
	{
		#region SelectingHelperMethods
		private void AddDocumentAndHierarchyToMove(
			DocumentListItemViewModel doc,
			List<DocumentListItemViewModel> allDocumentsToMove,
			Dictionary<Guid, (int OriginalIndex, int DocumentIndex)> originalIndices)
		{
			// Page must already be set, as SelectDocuments does, since it is stored as the
			// original page.
			if (!doc.Page.HasValue)
				throw new InvalidOperationException("Document.Page must be set before move.");

			// Only the first call for a document id records its page and index. IndexOf gives -1
			// when doc is not in _documents.
			if (!originalIndices.ContainsKey(doc.DocumentId))
			{
				originalIndices[doc.DocumentId] = (doc.Page.Value, _documents.IndexOf(doc));
			}

			if (!allDocumentsToMove.Contains(doc))
			{
				allDocumentsToMove.Add(doc);
			}
		}
		private List<DocumentListItemViewModel> GetDocumentsInRange(DocumentListItemViewModel startRow, DocumentListItemViewModel endRow)
		{
			// Both bounds are positions in the rows currently in _documents.
			int startIndex = _documents.IndexOf(startRow);
			int endIndex = _documents.IndexOf(endRow);

			// If either row is not in the current list, no range can be built and nothing is
			// selected.
			if (startIndex == -1 || endIndex == -1)
				return new List<DocumentListItemViewModel>();

			if (startIndex > endIndex)
				(startIndex, endIndex) = (endIndex, startIndex); // Swap if needed
			// Inclusive in both directions: start 7 and end 3 swap to 3 and 7, so Skip(3).Take(5)
			// returns rows 3 to 7.
			List<DocumentListItemViewModel> toReturn = _documents.Skip(startIndex).Take(endIndex - startIndex + 1).ToList();
			return toReturn;
		}

		private void OnKeyDown(KeyboardEventArgs e)
		{
			// Shift is tracked here so that OnCheckboxChanged can choose range selection.
			if (e.Key == "Shift")
			{
				_isShiftPressed = true;
			}
		}

		private void OnKeyUp(KeyboardEventArgs e)
		{
			if (e.Key == "Shift")
			{
				_isShiftPressed = false;
			}
		}

		private async Task<List<DocumentListItemViewModel>> GetDocumentHierarchy(List<Guid> documentIds, bool reverse = false)
		{
			if (SearchParameters == null)
				throw new InvalidOperationException("SearchParameters is required!");

			// Passes the current search, subset, filter, sort and page-comment settings so the
			// hierarchy matches the listed rows. A null Filter passes nulls for its three values.
			List<DocumentListItemViewModel> toreturn = await DocumentService.GetDocumentHierarchyByDocumentIds(documentIds,
				SearchParameters.DossierId,
				reverse,
				SearchParameters.SearchTerm,
				SubsetId,
				SearchParameters.Filter?.SelectedDocumentStates,
				SearchParameters.Filter?.SelectedSubsets,
				SearchParameters.Filter?.SelectedTags,
				OrderByFieldName,
				OrderAscending,
				SearchParameters.OnlyWithPageComments);

			return toreturn;
		}

		private void OnCheckboxChanged(ChangeEventArgs e, DocumentListItemViewModel selectedRow)
		{
			// A non-bool value counts as unchecked.
			bool isChecked = (e.Value is bool b) && b;

			List<DocumentListItemViewModel>? documentsToMove = _isShiftPressed && _lastDocumentSelected != null ?
				GetDocumentsInRange(_lastDocumentSelected, selectedRow) :
				[selectedRow];

			SelectDocuments(isChecked, documentsToMove);
			// The clicked row becomes the anchor for the next Shift-click, whether it was checked
			// or unchecked.
			_lastDocumentSelected = selectedRow;
			StateHasChanged();
		}

		private void SelectDocuments(bool newValue, List<DocumentListItemViewModel> documentsToSelect)
		{
			// Stamps the current page on each row. AddDocumentAndHierarchyToMove later requires
			// this value.
			documentsToSelect.ForEach(x => x.Page = PageNumber);
			// Select or deselect the selected documents directly
			foreach (var doc in _documents)
			{
				if (documentsToSelect.Any(d => d.DocumentId == doc.DocumentId))
				{
					doc.IsSelected = newValue;
				}
			}	

			// Update the _selectedDocuments list
			if (newValue && !_allDocumentsSelected || !newValue && _allDocumentsSelected)
			{
				// Add all the selected documents to _selectedDocuments (if not already added)
				_selectedDocuments.AddRange(documentsToSelect);
				// The list records the rows whose state differs from _allDocumentsSelected. While
				// that flag is set, unchecked rows are added and checked rows are removed.
				// DistinctBy drops repeats that AddRange may have added.
				_selectedDocuments = [.. _selectedDocuments.DistinctBy(x => x.DocumentId)];
			}
			else
			{
				// Remove all the deselected documents from _selectedDocuments directly
				foreach (var doc in documentsToSelect)
				{
					var documentToRemove = _selectedDocuments.SingleOrDefault(x => x.DocumentId == doc.DocumentId);
					if (documentToRemove != null)
					{
						_selectedDocuments.Remove(documentToRemove);
					}
				}
			}
		}
		#endregion

		private async Task HandlePreviewClicked(Guid documentId, string fileType)
		{
			// Previews are ignored while in cut mode.
			if (CutMode)
				return;

			// The extension is compared case-insensitively. A PDF shows its original file, and any
			// other type shows its active process file.
			bool isPdf = fileType?.Equals(".pdf", StringComparison.OrdinalIgnoreCase) == true;

			DownloadableFile documentFile = isPdf
			? await DocumentService.DownloadFile(documentId, FileType.Original)
			: await DocumentService.DownloadFile(documentId, FileType.ActiveProcessFile);


			byte[] pdfBytes = documentFile.Content.ToArray();
			// Empty content shows a warning toast instead of opening the preview.
			if (pdfBytes != null && pdfBytes.Length > 0)
			{
				_pdfData = pdfBytes;
				_showDocument = true;
				// Refresh stays paused while the preview is open, until CloseDocumentPreview
				// clears it.
				_pauseRefresh = true;
				if (Logger.IsEnabled(LogLevel.Information))
				{
					Logger.LogInformation("Document preview for document: {DocumentId} has been opened.", documentId);
				}
			}
			else
			{
				_toast.ShowWarning("Dit document heeft nog geen preview. Valideer het document zodat er een preview beschikbaar is.", "Geen preview mogelijk.");
			}
		}

		private void CloseDocumentPreview()
		{
			_showDocument = false;
			_pdfData = null;
			this._pauseRefresh = false;
		}

		private async Task LockDocument(Guid documentId)
		{
			await DocumentService.ToggleLocked(documentId, DossierId, true);
			await RefreshDocuments(false);
		}

		private async Task UnlockDocument(Guid documentId)
		{
			await DocumentService.ToggleLocked(documentId, DossierId, false);
			await RefreshDocuments(false);
		}

		private async Task HandleHasSimilarsClick(Guid documentId)
		{
			if (CutMode)
				return;

			await JSRuntime.InvokeVoidAsync("refreshTooltips");

			// Fills the route placeholders. The dossier id is formatted with the invariant
			// culture.
			string target = ("/dossier/{DossierId:int}/similar/{DocumentId:guid}" ?? "")
				.Replace("{DossierId:int}", DossierId.ToString(CultureInfo.InvariantCulture))
				.Replace("{DocumentId:guid}", documentId.ToString());
			NavigationManager.NavigateTo(target, forceLoad: false, replace: false);
			// After navigation, a location.reload call from JS forces a full page load.
			await JSRuntime.InvokeVoidAsync("location.reload");
		}

		private void ShowDocumentActivitiesDialog(int dossierId, Guid documentId)
		{
			if (_documentActivitiesDialog == null)
				throw new InvalidOperationException($"Ref to {nameof(_documentActivitiesDialog)} is required!");

			// fileName is null when the document is not among the current rows.
			DocumentListItemViewModel? doc = _documents.FirstOrDefault(d => d.DocumentId == documentId);
			string? fileName = doc?.FileName;

			_showDocumentActivitiesDialog = true; // Set the flag to show the dialog
			_documentActivitiesDialog.LoadActivities(documentId, dossierId, fileName); // Load activities
		}

		/// <summary>
		/// Recalculates a stable PageOffset for the last page.
		/// Preview numbering is taken from the rendered row count (_documents.Count),
		/// not from a fixed page size, so it stays correct on the final, short page.
		/// </summary>
		private void RebasePreviewNumbersForLastPage()
		{
			int previewCount = _documents.Count;
			// Example: TotalDocuments 45 with 10 rendered rows gives 35. At PageNumber 4 and
			// PageSize 10, PageOffset is 40 - 35 = 5.
			int totalFirstRows = Math.Max(0, TotalDocuments - previewCount);

			PageOffset = Math.Max(0, (PageNumber * PageSize) - totalFirstRows);
		}

		// Helper method to calculate the correct row number:
		private int GetDisplayRowNumber(int rowIndex)
		{
			// Continuing that example, row 0 shows 1 + 40 - 5 = 36. Results below 1 are raised to
			// 1.
			int rowNumber = (rowIndex + 1) + (PageNumber * PageSize) - PageOffset;
			return Math.Max(1, rowNumber);
		}

		private void DocumentActivitiesDialogClosed()
		{
			_showDocumentActivitiesDialog = false; // Hide the dialog when it is closed
		}

		private async Task ShowDocumentStructureDialog(Guid documentId)
		{
			if (_documentStructureDialog == null)
				throw new InvalidOperationException($"Ref to {nameof(_documentStructureDialog)} is required!");

			_showDocumentStructureDialog = true;
			await _documentStructureDialog.Show(documentId);
		}
		private void DocumentStructureDialogClosed()
		{
			_showDocumentStructureDialog = false;
		}

		public void Dispose()
		{
			_isDisposed = true;
			// Cancel runs before Dispose, because cancelling a disposed CancellationTokenSource
			// throws.
			_cts?.Cancel();
			_refreshTimer?.Dispose();
			_cts?.Dispose();
			_dotNetRef?.Dispose();
			// Unsubscribing stops the dialog service's event from reaching this disposed
			// component.
			_dialogService.RefreshDossierAsync -= _refreshDossierHandler;
			GC.SuppressFinalize(this);
		}

		private static string TruncateWithEllipsis(string input, int maxLength)
		{
			// Null, empty or short input is returned unchanged.
			if (string.IsNullOrEmpty(input) || input.Length <= maxLength)
				return input;

			// The result is maxLength characters plus the ellipsis: "abcdef" with 3 gives "abc…".
			return string.Concat(input.AsSpan(0, maxLength), "…".AsSpan());
		}
	}
}
