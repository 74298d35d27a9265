/*
 * Holds the grid's per-document actions: opening a document's manual validation page, repairing
 * and resubmitting a faulty document, removing a document from the current subset, and restoring
 * documents whose processing failed. Each action calls one service and reports the result through
 * the toast notification when one is set. All but the validation action then reload the grid with
 * RefreshDocuments(false). Service exceptions are caught and turned into a logged error and/or a
 * toast instead of being rethrown; only the missing-subset check throws to the caller.
 */
using System.Timers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Brateria.DossierManager.Portal.Services;
using Brateria.Common.Crosscutting.Portal.DossierRouteParameters;
using Brateria.Common.Crosscutting.Portal.Pagination;
using Brateria.DossierManager.Portal.AnonymizationServiceHandling;
using Brateria.DossierManager.Portal.Core.Services.ServiceRequests;
using Brateria.DossierManager.Portal.Documents.Filtering;
using Brateria.DossierManager.Portal.Documents.Models;
using Brateria.DossierManager.Portal.Documents.Services.DocumentRequests;
using Brateria.DossierManager.Portal.Documents.UploadDialog.Models;
using Brateria.DossierManager.Portal.Search.Models;
using Brateria.DossierManager.Portal.Subsets.Models;
using Brateria.DossierManager.Portal.Subsets.Services;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Requests;
using Brateria.Dossiers.Contracts.V1.DisplayTemplates.Enums;
using Telerik.Blazor.Components;
using Telerik.Blazor.Components.Grid.Models;
using Telerik.Blazor.Components.Notification;
using Telerik.Blazor.Components.Shared;
using Telerik.Blazor.Components.Tooltip.Common;
using Document = Brateria.DossierManager.Portal.Documents.Models.Document;

namespace Brateria.DossierManager.Portal.Documents.Components;

public partial class DocumentTable<TActionBar> : ComponentBase, IDisposable where TActionBar : DocumentTableActionBarBase
{
    #region Actions

    // Openen van een document reference
    private async Task ValidateDocumentReferenceAsync(Guid documentId)
    {
        // The current base-relative path is stored under "returnUrl" before the lookup starts, so
        // it is written even if the lookup fails or no navigation follows.
        SessionStorageService.SetItem("returnUrl", NavigationManager.ToBaseRelativePath(NavigationManager.Uri));

        try
        {
            var documentReferenceValidationUrl =
                await AnonymizeService.GetDocumentManualValidationUrlAsync(DossierId, documentId);
            // When the service returns no validation URL, the method ends silently, with no
            // navigation and no message.
            if (documentReferenceValidationUrl.ManualValidationUrl is not null)
            {
                // The full current URI is escaped so that it travels as one query value; for
                // example "?page=2" inside it becomes "%3Fpage%3D2" and does not split the outer
                // query string.
                var encodedReturnUrl = Uri.EscapeDataString(NavigationManager.Uri);
                NavigationManager.NavigateTo(
                    $"{documentReferenceValidationUrl.ManualValidationUrl}?app=dossiermanager&returnurl={encodedReturnUrl}");
            }
        }
        catch (Exception ex)
        {
            Logger.LogError("An error occurred while trying to validate a document: {Exception}", ex);
            // Because of the null-conditional call, the failure is only logged if no toast
            // component is attached.
            _toast?.ShowError("Er is iets fout gegaan tijdens het openen van het document.", "Er is een fout opgetreden");
        }
    }

    // Herstellen en verwerken document
    private async Task RecoverAndProcessDocument(Guid documentId)
    {
        try
        {
            var response = await DocumentService.RecoverAndProcessFaultyDocument([documentId], DossierId);

            // Success needs three things: a map, an entry for this document, and a non-null
            // process id. A null map, a missing key or a null value all lead to the warning.
            if (response.DocumentProcessIds is not null &&
                response.DocumentProcessIds.TryGetValue(documentId, out var processId) && processId.HasValue)
            {
                _toast?.ShowSuccess("Document gerepareerd en aangeboden voor verwerking.", "Aangeboden voor verwerking");
            }
            else
            {
                _toast?.ShowWarning("Document gerepareerd, maar niet automatisch aangeboden voor verwerking.",
                    "Niet aangeboden");
            }
        }
        catch (Exception ex)
        {
            Logger.LogError("An error occurred while trying to recover and process a document: {Exception}", ex);
            _toast?.ShowError("Repareren en verwerken is mislukt.", "Fout");
        }
        finally
        {
            // This runs in finally, so the grid reloads whether the service call succeeded or
            // threw.
            await RefreshDocuments(false);
        }
    }

    //Verwijderen document uit subset
    private async Task RemoveDocumentFromSubset(Guid documentId)
    {
        // This check is outside the try block, so a null or Guid.Empty subset id reaches the
        // caller as an exception and no refresh happens.
        if (SubsetId is null || SubsetId == Guid.Empty) throw new InvalidOperationException("SubsetId is required!");

        try
        {
            // The cast cannot fail here because the guard above has already rejected null.
            await SubsetService.RemoveDocumentsFromSubset((Guid) SubsetId, [documentId]);
            _toast?.ShowSuccess("Document verwijderd uit subset.", "Document verwijderd");
        }
        catch (Exception ex)
        {
            Logger.LogError("An error occurred while trying to remove a document from a subset: {Exception}", ex);
            _toast?.ShowError("Er is iets fout op gegaan tijdens het verwijderen van het document uit de subset",
                "Er is een fout opgetreden");
        }

        // The refresh sits after the try/catch, so it runs after both success and a caught
        // failure.
        await RefreshDocuments(false);
    }

    // Herstellen van mislukt verwerkte documenten in de grid
    private async Task RestoreDocumentsInGridAsync(IReadOnlyCollection<Guid> documentIds)
    {
        try
        {
            await DocumentService.RestoreDocuments(documentIds, DossierId);
            _toast?.ShowSuccess("Het herstellen van het document is gelukt.", "Document herstellen gelukt.");
            // The refresh is inside the try block, so it is skipped on failure, and an exception
            // thrown by the refresh itself also shows the restore-failed message.
            await RefreshDocuments(false);
        }
        catch (Exception)
        {
            // Unlike the other actions, this one does not log the exception; only the toast
            // reports it.
            _toast?.ShowError("Het herstellen van het document is mislukt. Probeer het nog eens.",
                "Document herstellen mislukt");
        }
    }

    #endregion
}
