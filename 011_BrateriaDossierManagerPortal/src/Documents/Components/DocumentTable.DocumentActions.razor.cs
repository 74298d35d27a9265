/*
 * Handles the document table's row and toolbar actions: confirmation and rename dialogs,
 * downloads, anonymizing, recovery, restore, subset changes, selection, sorting and a
 * cut-and-paste reordering preview. The anonymize, recover, validation, restore and subset actions
 * call DocumentService, SubsetService or AnonymizeService and then reload the table with
 * RefreshDocuments(false). Each dialog is opened in two steps: the referenced dialog component
 * gets its data first, then a _show flag makes it visible, and the matching Closed handler clears
 * that flag. Selecting all documents and entering cut mode set _pauseRefresh. Pasting rearranges
 * the in-memory _documents list and stores the absolute target position in _newOrderIndex.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.Core.Constants;
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;

namespace Brateria.DossierManager.Portal.Documents.Components
{
   public partial class DocumentTable<TActionBar> : ComponentBase, IDisposable
       where TActionBar : DocumentTableActionBarBase
   {
       /// <summary>
       /// Returns the selected documents for the action bar. Selected documents found in _documents
       /// come first, in table order, and the instances are taken from _documents. Selected
       /// documents not on the current page follow, sorted by Page with null pages last, then by
       /// DossierDocumentId.
       /// </summary>
       private ReadOnlyCollection<DocumentListItemViewModel> GetSelectedDocumentsForActionBar()
       {
           var selectedIds = _selectedDocuments.Select(doc => doc.DocumentId).ToHashSet();

           var allSelectedDocuments = _documents.Where(doc => selectedIds.Contains(doc.DocumentId)).ToList();

           var visibleIds = allSelectedDocuments.Select(doc => doc.DocumentId).ToHashSet();

           // A selected document with no page number gets int.MaxValue, so it sorts after every
           // paged one.
           var hiddenSelectedDocuments = _selectedDocuments
               .Where(doc => !visibleIds.Contains(doc.DocumentId))
               .OrderBy(doc => doc.Page ?? int.MaxValue)
               .ThenBy(doc => doc.DossierDocumentId)
               .ToList();

           allSelectedDocuments.AddRange(hiddenSelectedDocuments);

           return allSelectedDocuments.AsReadOnly();
       }

       private void GoToEmailPage(Guid documentId)
       {
           NavigationManager.NavigateTo(PageRouteConstants.EmailClusterRouteWithDocumentId(DossierId, documentId));
       }

       private void GoToCommentPage(Guid documentId)
       {
           NavigationManager.NavigateTo(PageRouteConstants.DossierPageCommentsRouteWithDossierId(DossierId, documentId));
       }

       private async Task ShowConfirmDeleteDialog(IReadOnlyCollection<Guid> documentIds, int dossierId, Guid? subsetId = null, bool allDocumentsCanBeDeleted = true)
       {
           // The dialog reference must exist before any data can be handed to it.
           if (_confirmDeleteDocumentsDialog is null)
           {
               throw new InvalidOperationException("Ref to _ConfirmDeleteDocumentsDialog is required!");
           }

           var hasChildren = false;
           // Without search parameters the hierarchy lookup is skipped and hasChildren stays
           // false.
           if (SearchParameters is not null)
           {
                try
                {
                    var related = await DocumentService.GetDocumentHierarchyByDocumentIds(
                        documentIds.ToList(), SearchParameters.DossierId, false, SearchParameters.SearchTerm, SubsetId, SearchParameters.Filter?.SelectedDocumentStates, SearchParameters.Filter?.SelectedSubsets, SearchParameters.Filter?.SelectedTags, OrderByFieldName, OrderAscending, false);
                    // A child counts only if it is outside the chosen ids and its parent is inside
                    // them. Example: deleting A while B has parent A and B is not chosen gives
                    // true.
                    hasChildren = related.Any(d => !documentIds.Contains(d.DocumentId)
                                                    && d.ParentDocumentId != null
                                                    && documentIds.Contains(d.ParentDocumentId.Value));
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(ex, "Could not determine if documents have children for deletion dialog");
                    // A failed lookup is logged and the dialog still opens, only without the child
                    // warning.
                    hasChildren = false;
                }
            }

            // Data is set before the flag so the dialog shows the current ids when it becomes
            // visible.
            _confirmDeleteDocumentsDialog.SetData(documentIds, dossierId, subsetId, allDocumentsCanBeDeleted, hasChildren);
           _showConfirmDeleteDocumentsDialog = true;
       }

       private async Task DeleteDocuments(IEnumerable<Guid> documentIds, bool allDocumentsCanBeDeleted)
        {
            // Copies the ids into a collection once, so the service call and the dialog read the
            // same snapshot.
            await ShowConfirmDeleteDialog([.. documentIds], DossierId, SubsetId, allDocumentsCanBeDeleted);
       }
       private void ShowConfirmHardDeleteDialog(List<Guid> documentIds, int dossierId, Guid? subsetId = null)
       {
           if (_confirmHardDeleteDocumentsDialog is null)
           {
               // Unlike the soft-delete dialog, no hierarchy lookup is done here.
               throw new InvalidOperationException("Ref to _ConfirmDeleteDocumentsDialog is required!");
           }
           _confirmHardDeleteDocumentsDialog.SetData(documentIds, dossierId, subsetId);
           _showConfirmHardDeleteDocumentsDialog = true;
       }
        private void HardDeleteDocuments(IEnumerable<Guid> documentIds)
        {
            ShowConfirmHardDeleteDialog([.. documentIds], DossierId, SubsetId);
        }

        private void ConfirmDeleteDialogClosed()
       {
           // Only the flag is reset, but the call still throws if the dialog reference is missing.
           if (_confirmDeleteDocumentsDialog is null)
           {
               throw new InvalidOperationException("Ref to _showConfirmDeleteDocumentsDialog is required!");
           }

           _showConfirmDeleteDocumentsDialog = false;
       }
       private void ConfirmHardDeleteDialogClosed()
       {
           if (_confirmHardDeleteDocumentsDialog is null)
           {
               throw new InvalidOperationException("Ref to _showConfirmDeleteDocumentsDialog is required!");
           }

           _showConfirmHardDeleteDocumentsDialog = false;
       }
       private async Task ShowEditFileNameDialog(Guid documentId)
       {
           if (_editFileNameDialog is null)
           {
               throw new InvalidOperationException("Ref to _editFileNameDialog is required!");
           }

           // The document is loaded before the dialog is made visible, so it never opens empty.
           await _editFileNameDialog.LoadDocument(documentId);

           _showEditFileNameDialog = true;
       }

       private void EditFileNameDialogClosed()
       {
           // Resets the nullable flag to null, not to false.
           _showEditFileNameDialog = null;
       }

       private async Task DownloadFile(Guid documentId, FileType fileType)
        {
            // The level check avoids building the log arguments when Information logging is off.
            if (Logger.IsEnabled(LogLevel.Information))
            {
                Logger.LogInformation("Started download document for document with id: {DocumentId} and type: {FileType}", documentId, fileType);
            }

            var downloadableFile = await DocumentService.DownloadFile(documentId, fileType);
            // Copies the content into an array that backs a MemoryStream. The
            // DotNetStreamReference streams that array to the JS function downloadFileFromStream
            // together with the file name. Both are disposed only after the awaited JS call
            // returns.
            var fileContent = downloadableFile.Content.ToArray();

            using var tmpStream = new MemoryStream(fileContent);
            using var streamRef = new DotNetStreamReference(tmpStream);

            await JSRuntime.InvokeVoidAsync("downloadFileFromStream", downloadableFile.FileName, streamRef);
        }

        private async Task AnonymizeDocument(Guid documentId, int dossierId)
        {
            try
            {
                await DocumentService.AnonymizeDocument(documentId, dossierId);
            }
            catch (Exception ex)
            {
                // The refresh below runs after a failed call too, but it is not inside the try, so
                // a failing refresh still throws.
                Logger.LogError("An error occurred while anonymizing a document: {Exception}", ex);
            }

            await RefreshDocuments(false);
        }

        private async Task RecoverFaultyDocument(Guid documentId)
        {
            try
            {
                await DocumentService.RecoverFaultyDocument(new List<Guid>(1)
                {
                    documentId
                }, DossierId);
            }
            catch (Exception ex)
            {
                Logger.LogError("An error occurred while trying to recover a document: {Exception}", ex);
            }
            finally
            {
                // The finally block reloads the table whether or not recovery succeeded.
                await RefreshDocuments(false);
            }
        }

        private async Task RecoverAndProcessFaultyDocument(Guid documentId)
        {
            try
            {
                await DocumentService.RecoverAndProcessFaultyDocument(new List<Guid>(1)
                {
                    documentId
                }, DossierId);
            }
            catch (Exception ex)
            {
                Logger.LogError("An error occurred while trying to recover and process a document: {Exception}", ex);
            }
            finally
            {
                await RefreshDocuments(false);
            }
        }

        private async Task GoToManualValidation(Guid documentId)
        {
            try
            {
                var validateResponse = await AnonymizeService.GetDocumentManualValidationUrlAsync(DossierId, documentId);
                // Sends the user to the validation URL with an app marker and the current page
                // URI, escaped as returnurl.
                NavigationManager.NavigateTo(validateResponse.ManualValidationUrl + "?app=dossiermanager&returnurl=" + Uri.EscapeDataString(NavigationManager.Uri));
            }
            catch (Exception ex)
            {
                Logger.LogError("An error occurred while trying to go to manual validation: {Exception}", ex);
            }
            finally
            {
                // The refresh runs even after navigation has started.
                await RefreshDocuments(false);
            }
        }

        private static bool IsContainer(string? fileExtension)
        {
            // The extension is lowercased before the lookup, so ".ZIP" and ".zip" give the same
            // answer.
            return FileExtensionConstants.ArchiveFileTypes.Contains(fileExtension?.ToLowerInvariant());
        }

        /// <summary>
        /// The states manual validation accepts: ready for validation, saved or finished (Anonymized).
        /// </summary>
        private static bool CanBeValidated(DocumentState state)
        {
            return state is DocumentState.ValidationReady or DocumentState.Saved or DocumentState.Anonymized;
        }

        #region event-handlers
        private void CheckAllDocuments(bool isChecked)
        {
            // Selecting all also pauses refresh while it is on. Each loaded row is marked, and the
            // explicit selection list is emptied whether checking or unchecking.
            _allDocumentsSelected = isChecked;
            _pageDocumentsSelected = isChecked;
            _pauseRefresh = isChecked;

            foreach (var doc in _documents)
            {
                doc.IsSelected = isChecked;
            }

            _selectedDocuments = [];

            StateHasChanged();
        }

        private void CheckPageDocuments(ChangeEventArgs e)
        {
            // The change value must be a bool; anything else becomes null and throws.
            var isChecked = e.Value as bool?;

            if (isChecked is null)
            {
                throw new InvalidOperationException("isChecked cannot be empty");
            }

            // Indexes the first and last rows directly, so this throws on an empty page.
            var first = _documents[0];
            var last = _documents[^1];
            var changedDocuments = GetDocumentsInRange(first, last);

            SelectDocuments(isChecked.GetValueOrDefault(), changedDocuments);

            _pageDocumentsSelected = isChecked.GetValueOrDefault();

            StateHasChanged();
        }

        private void ChangeSortOrder(string orderByFieldName)
        {
            // Clicking the current column flips the direction, and a new column starts ascending.
            // Example: Name ascending, click Name gives descending; click Date gives Date
            // ascending.
            OrderAscending = OrderByFieldName != orderByFieldName || !OrderAscending;
            OrderByFieldName = orderByFieldName;
            _sortingService.OrderByFieldName = orderByFieldName;
            _sortingService.SortAscending = OrderAscending;
            // The callback task is not awaited.
            ChangeSortOrderCallback.InvokeAsync();
        }

        /// <summary>
        /// On a subset page the documents are assigned back to the current subset before they are
        /// restored.
        /// </summary>
        private async Task RestoreDocument(IReadOnlyCollection<Guid> documentIds)
        {
            // Exceptions from either service call propagate and skip the refresh.
            if (SubsetId.HasValue)
            {
                await SubsetService.AddDocumentsToSubset(SubsetId.Value, documentIds);
            }

            await DocumentService.RestoreDocuments(documentIds, DossierId);

            await RefreshDocuments(false);
        }

        private async Task RemoveFromSubset(Guid documentId)
        {
            // Uses SubsetId.Value, so this throws when no subset is set.
            await SubsetService.RemoveDocumentsFromSubset(SubsetId!.Value, [documentId]);

            await RefreshDocuments(false);
        }
        #endregion

        #region toolbar event-handlers
        private void HandleCutModeChange(bool newCutMode)
        {
            CutMode = newCutMode;
            // Refresh stays paused while cut mode is on. Entering copies the current selection
            // into _cutDocuments, and leaving clears it.
            _pauseRefresh = newCutMode;

            if (newCutMode)
            {
                _cutDocuments = [.. _selectedDocuments];
            }
            else
            {
                _cutDocuments = [];
            }
        }

        private void HandleManualRefreshPauseChanged(bool isPaused)
        {
            _isManuallyPaused = isPaused;
        }

        private async Task HandleRowClicked(int targetIndex)
        {
            await PasteDocuments(targetIndex);
        }

        private Task PasteDocuments(int targetIndex)
        {
            // Uses the _selectedDocuments list itself, not a copy.
            var documentsToMove = _selectedDocuments;
            if (documentsToMove.Count == 0) return Task.CompletedTask;
            var docsToInsert = new List<DocumentListItemViewModel>();

            var originalIndices = new Dictionary<Guid, (int Page, int IndexOnPage)>();

            foreach (var doc in documentsToMove)
            {
                AddDocumentAndHierarchyToMove(doc, docsToInsert, originalIndices);
            }

            // Sorts by the (Page, IndexOnPage) tuple, so the first entry is the earliest original
            // position.
            docsToInsert = docsToInsert
                .OrderBy(doc => originalIndices[doc.DocumentId])
                .ToList();

            var firstDoc = docsToInsert[0];
            // Compares absolute positions. Example: PageSize 10, first doc on page 1 at index 3
            // gives 13; target page 2 index 5 gives 25, so the move is downward. If firstDoc.Page
            // is null the lifted comparison is false.
            var isMovingDown = (firstDoc.Page * PageSize + originalIndices[firstDoc.DocumentId].IndexOnPage) < (PageNumber * PageSize + targetIndex);

            var isFromSamePage = originalIndices[firstDoc.DocumentId].Page == PageNumber;

            // Selected rows on this page are removed. When moving down, each selected row that is
            // not on this page adds one to PageOffset.
            foreach (var doc in documentsToMove)
            {
                var existing = _documents.Find(x => x.DocumentId == doc.DocumentId);
                if (existing != null)
                {
                    _documents.Remove(existing);
                }
                else if (isMovingDown)
                {
                    PageOffset++;
                }
            }

            // Removing rows above the target shifts later rows up, so the target index moves back
            // by that count. Example: target 5 with moved rows at indices 1 and 3 gives 3.
            if (isMovingDown && isFromSamePage)
            {
                var removedBeforeTarget = docsToInsert.Count(d =>
                    originalIndices.ContainsKey(d.DocumentId) &&
                    originalIndices[d.DocumentId].Page == PageNumber &&
                    originalIndices[d.DocumentId].IndexOnPage < targetIndex);

                targetIndex -= removedBeforeTarget;
            }

            targetIndex = Math.Clamp(targetIndex, 0, _documents.Count);

            // Only selected documents are inserted, in selection order. docsToInsert is used only
            // to find the earliest position and to count shifted rows.
            var newDocuments = documentsToMove
                .Where(d => !_documents.Any(x => x.DocumentId == d.DocumentId))
                .ToList();

            _documents.InsertRange(targetIndex, newDocuments);

            var movedIds = new HashSet<Guid>(documentsToMove.Select(d => d.DocumentId));
            FixHierarchyLevelsForPreview(movedIds);

            // Example: PageSize 10, PageNumber 2, target 3 and PageOffset 1 give 22.
            _newOrderIndex = targetIndex + (PageSize * PageNumber) - PageOffset;
            StateHasChanged();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Moves the selection to the end of the current page when moving down, or to its start
        /// otherwise, instead of a clicked row.
        /// </summary>
        public void PasteDocuments(bool movingDown)
        {
            var documentsToMove = _selectedDocuments;
            if (documentsToMove.Count == 0) return;

            var docsToInsert = new List<DocumentListItemViewModel>();
            var originalIndices = new Dictionary<Guid, (int Page, int IndexOnPage)>();

            foreach (var doc in documentsToMove)
            {
                AddDocumentAndHierarchyToMove(doc, docsToInsert, originalIndices);
            }

            docsToInsert = docsToInsert
                .OrderBy(d => originalIndices[d.DocumentId].Page)
                .ThenBy(d => originalIndices[d.DocumentId].IndexOnPage)
                .ToList();

            foreach (var doc in documentsToMove)
            {
                var existing = _documents.Find(x => x.DocumentId == doc.DocumentId);
                if (existing != null)
                {
                    _documents.Remove(existing);
                }
                else if (movingDown)
                {
                    PageOffset++;
                }
            }

            int insertIndex = movingDown ? _documents.Count : 0;

            var newDocuments = documentsToMove
                .Where(d => !_documents.Any(x => x.DocumentId == d.DocumentId))
                .ToList();

            // When no selected document needs inserting, the hierarchy fix is skipped as well.
            if (newDocuments.Count > 0)
            {
                _documents.InsertRange(insertIndex, newDocuments);

                var movedIds = new HashSet<Guid>(documentsToMove.Select(d => d.DocumentId));

                FixHierarchyLevelsForPreview(movedIds);
            }

            if (movingDown)
            {
                RebasePreviewNumbersForLastPage();
            }

            // Example: 50 total documents and 3 entries in docsToInsert give 47. The result never
            // goes below 0. Moving up always gives 0.
            _newOrderIndex = movingDown ? Math.Max(0, TotalDocuments - docsToInsert.Count) : 0;
            StateHasChanged();
        }

        private void HandleMoveDocuments(string direction)
        {
            // Any direction other than "up" is handled as down.
            if (direction == "up")
            {
                PageOffset = 0;
            }

            _mergeOnNextLoad = true;
            // Up merges at index 0, and down passes -1.
            _mergeInsertIndex = direction == "up" ? 0 : -1;

            // The target page is "0" for up and TotalPages, formatted as invariant text, for down.
            var targetPage = direction == "up" ? "0" : TotalPages.ToString(CultureInfo.InvariantCulture);

            ChangePage(targetPage);
        }
        #endregion
        #region helper-methods
        private int GetTargetIndex(int targetIndex)
        {
            // Keeps the index between 0 and the row count, the same clamp PasteDocuments applies.
            return Math.Clamp(targetIndex, 0, _documents.Count);
        }
        #endregion
    }
}
