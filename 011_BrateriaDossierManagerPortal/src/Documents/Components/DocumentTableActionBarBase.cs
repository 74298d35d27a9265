/*
 * Backs a Blazor document table's action bar, acting on whatever documents the parent reports as
 * selected through GetSelectedDocumentsCallBack. Each action fetches that selection and filters it
 * by state, removal flag or file extension. It warns through the Toast component when documents
 * are left out, then calls a document or anonymize service or one of the parent's event callbacks.
 * Validation and re-validation get a manual validation URL, add return-URL and batch query
 * parameters and navigate there, and ask the service to recover the documents if navigation
 * throws. Most actions end by calling RefreshDocumentsCallBack and clearing AllChecked, while
 * LoadingDocuments and the shared loader service mark long-running work.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Logging;
using Brateria.DossierManager.Portal.Common.Components.Loader;
using Brateria.DossierManager.Portal.Common.Toast;
using Brateria.DossierManager.Portal.Core.Anonymize.Services;
using Brateria.DossierManager.Portal.Core.Constants;
using Brateria.DossierManager.Portal.Core.Documents.Services;
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;
using Brateria.DossierManager.Portal.Core.Settings.Services;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.DossierManager.Portal.Documents.Components;

public abstract class DocumentTableActionBarBase : ComponentBase
{
    /// <summary>
    /// Tracks whether the loader already shows progress, so SetProcess sets the loader text only on
    /// the first call of a run and clears the flag again when the loader closes.
    /// </summary>
    private bool _isProcessing;
    /// <summary>
    /// Session storage key for the refresh-pause flag, which is stored as the string that
    /// bool.ToString gives, so it lasts for the browser session across re-creations of this
    /// component.
    /// </summary>
    private const string SessionKeyRefreshPaused = "DocumentTable_RefreshManuallyPaused";
    
    [Parameter, EditorRequired] 
    public int DossierId { get; set; }

    [Parameter]
    public Guid SubsetId { get; set; }

    /// <summary>
    /// Parent-supplied reload of the table; it runs after restore, delete, recovery and every
    /// validation outcome, so the grid shows the states set on the server.
    /// </summary>
    [Parameter, EditorRequired]
    public Func<Task> RefreshDocumentsCallBack { get; set; } = null!;

    /// <summary>
    /// Select-all toggle state; SelectAllDocuments flips it, and successful restore, delete,
    /// recover and re-validate actions reset it, as does SetProcess whenever it closes the loader.
    /// </summary>
    protected bool AllChecked { get; set; }

    protected bool LoadingDocuments { get; set; }

    [Parameter, EditorRequired]
    public Func<Task<IReadOnlyCollection<DocumentListItemViewModel>>> GetSelectedDocumentsCallBack { get; set; } = null!;

    [Parameter, EditorRequired]
    public RenviRo? Toast { get; set; }

    [Inject] 
    protected IDocumentService documentService { get; init; } = null!;

    [Parameter, EditorRequired]
    public EventCallback<(IEnumerable<Guid> documentIds, bool removeDocuments)> RemoveDocumentsCallback { get; set; }

    [Parameter, EditorRequired]
    public EventCallback<IEnumerable<Guid>> HardDeleteDocumentsCallback { get; set; }

    [CascadingParameter]
    private Task<AuthenticationState> AuthenticationStateTask { get; set; } = default!;

    [Parameter, EditorRequired]
    public EventCallback<bool> CheckAllDocumentsCallBack { get; set; }

    [Parameter]
    public EventCallback<bool> ManualRefreshPauseChanged { get; set; }

    [Parameter]
    public bool IsRefreshManuallyPaused { get; set; }

    [Parameter]
    public bool IsCommentPage { get; set; }

    [Inject] 
    protected SessionStorageService SessionStorageService { get; set; } = null!;

    protected override void OnInitialized()
    {
        // Blazor assigns parameters before OnInitialized, so a stored value here overrides the
        // parent's initial IsRefreshManuallyPaused; without a stored key the parameter stays as
        // given.
        if (SessionStorageService.TryGetItem(SessionKeyRefreshPaused, out string? value))
        {
            // A value that does not parse, such as an empty string, counts as not paused.
            IsRefreshManuallyPaused = bool.TryParse(value, out bool isPaused) && isPaused;
        }
        
        base.OnInitialized();
    }

    protected async Task ToggleManualRefreshPause()
    {
        IsRefreshManuallyPaused = !IsRefreshManuallyPaused;
        // Saved before notifying the parent, so a re-created bar reads the same state back in
        // OnInitialized; true is stored as "True", which bool.TryParse accepts.
        SessionStorageService.SetItem(SessionKeyRefreshPaused, IsRefreshManuallyPaused.ToString());
        
        // ManualRefreshPauseChanged is optional, so the parent is notified only when it bound a
        // handler.
        if (ManualRefreshPauseChanged.HasDelegate)
        {
            await ManualRefreshPauseChanged.InvokeAsync(IsRefreshManuallyPaused);
        }
        
        StateHasChanged();
    }

    protected async Task RefreshDocuments()
    {
        if (RefreshDocumentsCallBack is null)
        {
            throw new InvalidOperationException("Function RefreshDocumentsCallBack is required!");
        }

        await RefreshDocumentsCallBack();
    }

    protected async Task RestoreDocuments()
    {
        if (GetSelectedDocumentsCallBack == null)
        {
            throw new InvalidOperationException("Function GetSelectedDocumentsCallBack is required!");
        }

        // Nothing selected ends the action silently, with no toast.
        var documents = await GetSelectedDocumentsCallBack();

        if (documents.Count == 0)
        {
            return;
        }

        // Rejected only when no selected document is removed; a mixed selection goes on and gets a
        // warning below.
        if (!documents.Any(d => d.IsRemoved))
        {
            Toast?.ShowError("Alleen documenten met de status 'Verwijderd' kunnen worden hersteld. Herstellen mislukt.", "Foutieve documentselectie.");
            return;
        }
        
        try
        {
            Toast?.ShowSuccess("Het herstellen van de documenten is gelukt.", "Documenten herstellen gelukt.");

            // With a mixed selection, for example two removed and one active document, the warning
            // is added and only the two removed ones are sent to RestoreDocuments.
            if (documents.Any(d => !d.IsRemoved))
            {
                Toast?.ShowWarning("Alleen documenten met de status 'Verwijderd' kunnen worden hersteld. Niet alle documenten worden hersteld.", "Foutieve documentselectie.");
            }

            // RefreshDocuments runs only after the restore call returns, and any exception from
            // either call lands in the catch with a single error toast.
            await documentService.RestoreDocuments(documents.Where(d => d.IsRemoved).Select(d => d.DocumentId), DossierId);
            await RefreshDocuments();
            AllChecked = false;
        }
        catch (Exception)
        {
            Toast?.ShowError("Het herstellen van de documenten is mislukt. Probeer het nog eens.", "Documenten herstellen mislukt");
        }
    }

    protected async Task ShowDeleteDocumentsDialog()
    {
        if (GetSelectedDocumentsCallBack == null)
        {
            throw new InvalidOperationException("Function GetSelectedDocumentsCallBack is required!");
        }
        var selectedDocuments = await GetSelectedDocumentsCallBack();
        if (selectedDocuments.Count == 0)
        {
            return;
        }
        
        // Awaited before the try, because the role check below decides between hard delete and
        // soft removal.
        var authenticationState = await AuthenticationStateTask;
        // The states that block deletion (rejected, decided-removed, decided, archival) are not
        // states of this system, so none blocks it.
        var deleteStates = Array.Empty<DocumentState>();

        // Any selected document whose state is in deleteStates blocks the whole delete, not just
        // that document.
        var allowDelete = !selectedDocuments.Any(d => deleteStates.Contains(d.State));
        if (!allowDelete)
        {
            Toast?.ShowWarning("Voor authentieke documenten werk de werkvoorraad bij.", "Documenten verwijderen");
            return;
        }

        try
        {
            var documentIds = selectedDocuments.Select(d => d.DocumentId);
            
            // Users in the hard-delete role get the permanent delete callback; all others get the
            // remove callback with the flag set to true.
            if (authenticationState.User.IsInRole(UserRoleConstants.HardDeleteDocuments))
            {
                await HardDeleteDocumentsCallback.InvokeAsync(documentIds);   
            }
            else
            {
                await RemoveDocumentsCallback.InvokeAsync((documentIds, true));   
            }
        }
        catch (Exception ex)
        {
            // Returning here skips the refresh below, so a failed delete leaves the table as it
            // was.
            Toast?.ShowError("Er is iets fout gegaan met het verwijderen uit de database. Probeer het nog eens.", "Documenten verwijderen");
            return;
        }

        // Refresh runs in its own try so a refresh failure gets a different message from a failed
        // delete.
        try
        {
            await RefreshDocumentsCallBack();
            AllChecked = false;
        }
        catch (Exception ex)
        {
            Toast?.ShowError("Het verwijderen is mislukt. Probeer het nog eens.", "Documenten verwijderen mislukt");
        }
    }


    public async Task SelectAllDocuments()
    {
        // The new value is passed on, so going from false to true asks the parent to check every
        // row.
        AllChecked = !AllChecked;

        await CheckAllDocumentsCallBack.InvokeAsync(AllChecked);
    }

    protected async Task OpenSelectedDocumentComments()
    {
        if (GetSelectedDocumentsCallBack == null)
            throw new InvalidOperationException("Function GetSelectedDocumentsCallBack is required!");

        var selectedDocuments = await GetSelectedDocumentsCallBack();

        // Only a selection of exactly one document opens its comments; zero or several give the
        // same warning.
        if (selectedDocuments.Count != 1)
        {
            Toast?.ShowWarning("Selecteer precies een document om de opmerkingen te bekijken.", "Documentselectie");
            return;
        }

        var selectedDocument = selectedDocuments.Single();

        // Navigates within the app to the comments route built from the dossier and the single
        // document.
        NavigationManager.NavigateTo(PageRouteConstants.DossierPageCommentsRouteWithDossierId(DossierId, selectedDocument.DocumentId));
    }

    /// <summary>
    /// Shared loader whose text and progress SetProcess drives during validation.
    /// </summary>
    [Inject]
    private LoaderService _loaderService { get; init; } = null!;

    [Inject]
    protected IAnonymizeService AnonymizeService { get; init; } = null!;

    [Inject]
    protected NavigationManager NavigationManager { get; set; } = null!;
    
    [Inject]
    protected ILogger<DocumentTableActionBarBase> Logger { get; set; } = null!;
        
    [Inject]
    private ToastService ToastService { get; set; } = null!;


    protected Task ValidateDocuments(bool orderAscending, string orderByFieldName)
    {
        // Plain validation sends no comment id, so the validation URL gets no commentid parameter.
        return ValidateSelectedDocuments(orderAscending, orderByFieldName, commentId: null);
    }

    protected Task ValidateDocumentsForComments(bool orderAscending, string orderByFieldName)
    {
        // A fresh id per call is added to the validation URL as commentid.
        Guid commentId = Guid.NewGuid();
        return ValidateSelectedDocuments(orderAscending, orderByFieldName, commentId);
    }

    /// <summary>
    /// Shared path for both validation entry points: filters the selection to ValidationReady
    /// documents, requests a manual validation URL for them as one group and navigates to it. Every
    /// outcome after the request resets the loader and LoadingDocuments and refreshes the table.
    /// </summary>
    private async Task ValidateSelectedDocuments(bool orderAscending, string orderByFieldName, Guid? commentId)
    {
        if (GetSelectedDocumentsCallBack == null)
        {
            throw new InvalidOperationException("Function GetSelectedDocumentsCallBack is required!");
        }

        if (RefreshDocumentsCallBack == null)
        {
            throw new InvalidOperationException("Function RefreshDocumentsCallBack is required!");
        }
        // Copied into a list so it can be filtered and counted several times below.
        var selectedDocuments = (await GetSelectedDocumentsCallBack()).ToList();

        if (selectedDocuments.Count == 0)
        {
            return;
        }
        
        var invalidDocumentStates = new List<DocumentState>(10)
        {
            DocumentState.Processing,
            DocumentState.Error
        };

        var allowedDocumentStates = new List<DocumentState>(3)
        {
            DocumentState.ValidationReady
        };
        
        // A removed document is also valid when its state before removal was ValidationReady.
        var validDocuments = selectedDocuments
            .Where(d => allowedDocumentStates.Contains(d.State) || (d.IsRemoved && allowedDocumentStates.Contains(d.OriginalState)))
            .ToList();
        
         // If none is valid the action stops before the loader starts or any service is called.
         if (validDocuments.Count == 0)
         {
             Toast?.ShowWarning("LET OP! U kunt alleen documenten valideren die de status 'Klaar voor validatie', 'Uitgesteld' of 'Klaar' hebben. Geen van de geselecteerde documenten heeft een van deze statussen.", "Foutieve documentselectie");
             return;
         }
         
         // Only Processing or Error documents trigger this warning; other states outside the
         // allowed list are dropped without one. Selecting ValidationReady, Error and Validating
         // sends one document, warns once, and drops Validating silently.
         if (selectedDocuments.Where(d => invalidDocumentStates.Contains(d.State)).Any())
         {
             Toast?.ShowWarning("LET OP! U kunt alleen documenten valideren die de status 'Klaar voor validatie', 'Uitgesteld' of 'Klaar' hebben.  Hierdoor worden niet alle door u geselecteerde documenten naar het validatiescherm gestuurd.", "Foutieve documentselectie");

         }
         
         LoadingDocuments = true;

        // One group id ties this batch together; it goes into the request, the URL and the failure
        // recovery call.
        var groupId = Guid.NewGuid();

        var total = validDocuments.Count;
        // Calling with process equal to total shows the loader at 100 percent while the request
        // runs.
        SetProcess(total, total);

        var documentIds = validDocuments.Select(d => d.DocumentId).ToList();
        ValidateDocumentsResponseDto response;
        try
        {
            // Uses the caller's sort direction and field so the validation screen gets the
            // documents in the table's order.
            response = await ProcessDocuments(documentIds, groupId, orderAscending, orderByFieldName);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Requesting the validation URL failed for documents with ids: {DocumentIds}", documentIds);
            Toast?.ShowWarning($"Er is iets fout gegaan tijdens het valideren van de documenten: {string.Join(",", validDocuments.Select(d => d.DocumentId))}.", "Er is een fout opgetreden");
            LoadingDocuments = false;
            // Closing the loader with a null process also resets AllChecked.
            SetProcess(null, total);
            await RefreshDocumentsCallBack();
            return;
        }
        
        // A response without a process map is treated the same as a failed request.
        if(response.DocumentProcessIds is null)
        {
            Toast?.ShowWarning($"Er is iets fout gegaan tijdens het valideren van de documenten: {string.Join(",", validDocuments.Select(d => d.DocumentId))}.", "Er is een fout opgetreden");
            LoadingDocuments = false;
            SetProcess(null, total);
            await RefreshDocumentsCallBack();
            return;
        }
        
        // Entries with a process id count as started; entries with a null value are collected as
        // faulty ids for the toasts below.
        var succeededDocumentIds = response.DocumentProcessIds.Where(d => d.Value is not null).ToDictionary(d => d.Key, d => d.Value!.Value);
        var faultyDocumentIds = response.DocumentProcessIds.Where(d => d.Value == null).Select(d => d.Key).ToList();

        // Both counts compare against the full selection, not the filtered list. With five
        // selected and two faulty, this partial warning is logged and shown.
        if (faultyDocumentIds.Count > 0 && faultyDocumentIds.Count != selectedDocuments.Count)
        {
            Logger.LogError("An exception occurred while trying to validate documents, with Ids: {Ids}", string.Join(",", faultyDocumentIds));
            Toast?.ShowWarning($"Er is iets fout gegaan tijdens het openen van sommige van de documenten: {string.Join(",", faultyDocumentIds)}.", "Er is een fout opgetreden");
        }
        
        var manualValidationUri = response.ManualValidationUrl!.ToString();
        var returnUrl = Uri.EscapeDataString(NavigationManager.Uri);
        // The current page, percent-encoded, is passed as returnurl, giving for example
        // base?app=dossiermanager&returnurl=...&commentid=...&groupId=....
        manualValidationUri += $"?app=dossiermanager&returnurl={returnUrl}";

        // commentid
        if (commentId is not null)
            manualValidationUri += $"&commentid={commentId.Value}";

        // groupid
        manualValidationUri += $"&groupId={groupId.ToString()}";

        LoadingDocuments = false;
        
        // Only when every selected document came back faulty does the user get the all-failed
        // error; navigation still goes ahead.
        if(faultyDocumentIds.Count == selectedDocuments.Count)
        {
            Toast?.ShowError("Er is iets fout gegaan tijdens het openen van sommige van de documenten, geen documenten kunnen worden gevalideerd.", "Er is een fout opgetreden.");
        }
        
        if(faultyDocumentIds.Count == 0)
        {
            Toast?.ShowSuccess("Documenten klaar gezet voor validatie.", "Success");
        }
        
        // Waits one second between the result toasts and the navigation.
        await Task.Delay(1000);

        try
        {
            // Neither forceLoad nor replace is set, so navigation goes through the router and adds
            // a history entry.
            NavigationManager.NavigateTo(manualValidationUri, false, false);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Navigation to validation URL failed, recovering faulty documents with ids: {DocumentIds}", succeededDocumentIds.Keys);
            Toast?.ShowError("Er is iets fout gegaan tijdens het doorsturen naar de validatiepagina. De documenten worden hersteld.", "Navigatie mislukt");

            // Recovery is keyed by the dossier and group id, covering the whole batch rather than
            // single documents.
            await documentService.RedirectToValidationFailed(DossierId, groupId);
        }
        finally
        {
            // Runs on success and on failure, so the loader and busy flag never stay on after
            // navigation.
            SetProcess(null, total);
            LoadingDocuments = false;
            await RefreshDocumentsCallBack();
        }
    }

    /// <summary>
    /// Sends documents that are In Use (Validating) back to the manual validation screen,
    /// identified by their process ids.
    /// </summary>
    protected async Task ReValidateDocuments()
    {
        if (GetSelectedDocumentsCallBack == null)
        {
            throw new InvalidOperationException("Function GetSelectedDocumentsCallBack is required!");
        }

        if (RefreshDocumentsCallBack == null)
        {
            throw new InvalidOperationException("Function RefreshDocumentsCallBack is required!");
        }

        var selectedDocuments = await GetSelectedDocumentsCallBack();

        // Archive file types are dropped first; the extension is lower-cased before comparison, so
        // case does not matter.
        var validDocuments = selectedDocuments
            .Where(d => !FileExtensionConstants.ArchiveFileTypes.Contains(d.OriginalFileExtension?.ToLowerInvariant()))
            .ToList();

        // A selection with only archive files, or none at all, ends here without a toast.
        if (validDocuments.Count == 0)
        {
            return;
        }

        // The cap of 50 applies to the non-archive documents before state filtering, so a
        // selection of 60 with only 10 in Validating is still refused.
        if (validDocuments.Count > 50)
        {
            Toast?.ShowWarning("LET OP! U kunt maximaal 50 documenten tegelijk herstellen uit de status 'In gebruik'. Pas uw selectie aan.", "Foutieve documentselectie");
            return;
        }
        
        var invalidDocumentStates = new List<DocumentState>(12)
        {
            DocumentState.Processing,
            DocumentState.Error,
            DocumentState.ValidationReady
        };

        var allowedDocumentStates = new List<DocumentState>(1)
        {
            DocumentState.Validating
        };

        // Stops when no document is in Validating.
        if (!validDocuments.Any(d => allowedDocumentStates.Contains(d.State)))
        {
            Toast?.ShowWarning("LET OP! U kunt alleen de toverstaf gebruiken bij documenten met de status 'In Gebruik'. Geen van de geselecteerde documenten heeft deze status.", "Foutieve documentselectie");
            return;
        }

        // Removed documents are excluded even when their state is Validating.
        if (validDocuments.Any(d => invalidDocumentStates.Contains(d.State) || !allowedDocumentStates.Contains(d.State) || d.IsRemoved))
        {
            // Keeps only documents that are not removed and are in Validating; all others are
            // dropped after the warning.
            Toast?.ShowWarning("LET OP! U kunt alleen de toverstaf gebruiken bij documenten met de status 'In Gebruik'. Hierdoor worden niet alle door u geselecteerde documenten naar het validatiescherm gestuurd.", "Foutieve documentselectie");
            validDocuments = validDocuments.Where(d => !d.IsRemoved).Where(x => allowedDocumentStates.Contains(x.State)).ToList();
        }

        LoadingDocuments = true;

        var documentIds = validDocuments.Select(x => x.DocumentId).ToList();
        string? manualValidationUri;
        try
        {
            // Any exception here, including a response without a URL, goes to the catch below,
            // which skips navigation.
            var reValidateResponse = await AnonymizeService.GetDocumentManualReValidationUrlAsync(DossierId, documentIds);

            if (reValidateResponse.ManualValidationUrl is null)
            {
                throw new InvalidOperationException("Ref to ManualValidationUrl is required!");
            }
            
            var processIds = reValidateResponse.ProcessIds;

            manualValidationUri = reValidateResponse.ManualValidationUrl.ToString();
            var returnUrl = Uri.EscapeDataString(NavigationManager.Uri);
            manualValidationUri += $"?app=dossiermanager&returnurl={returnUrl}";

            // Process ids are joined with hyphens into one processids value, such as id1-id2.
            var processList = String.Join("-", processIds);
            manualValidationUri += $"&processids={processList}";

            LoadingDocuments = false;
            // Cleared once the URL is built, before navigation is attempted.
            AllChecked = false;
        }
        catch (Exception)
        {
            Toast?.ShowError("Er is iets fout gegaan tijdens het openen van sommige van de documenten", "Er is een fout opgetreden");
            LoadingDocuments = false;
            await RefreshDocumentsCallBack();
            return;
        }

        try
        {
            NavigationManager.NavigateTo(manualValidationUri, false, false);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Navigation to re-validation URL failed, recovering faulty documents with ids: {DocumentIds}", documentIds);
            Toast?.ShowError("Er is iets fout gegaan tijdens het doorsturen naar de validatiepagina. De documenten worden hersteld.", "Navigatie mislukt");

            // If navigation throws, the same document ids go to RecoverFaultyDocument so the
            // server can take them back out of validation.
            await documentService.RecoverFaultyDocument(documentIds, DossierId);
        }
        finally
        {
            LoadingDocuments = false;
            await RefreshDocumentsCallBack();
        }
    }

    /// <summary>
    /// Repairs the selected documents through the document service without any state filtering,
    /// then refreshes the table.
    /// </summary>
    protected async Task RecoverFaultyDocuments()
    {
        try
        {
            // Set before the checks so the finally block clears it on every exit, including the
            // early return and the exceptions.
            LoadingDocuments = true;
            if (GetSelectedDocumentsCallBack == null)
            {
                throw new InvalidOperationException("Function GetSelectedDocumentsCallBack is required!");
            }

            var selectedDocuments = await GetSelectedDocumentsCallBack();

            if (selectedDocuments.Count == 0)
            {
                // An empty selection returns here, but finally still clears LoadingDocuments.
                return;
            }

            await documentService.RecoverFaultyDocument(selectedDocuments.Select(x => x.DocumentId).ToList(), DossierId);
            await RefreshDocuments();
            AllChecked = false;
            if (Logger.IsEnabled(LogLevel.Information))
            {
                Logger.LogInformation("Documents with ids: {DocumentId} have been repared.", selectedDocuments.Select(x => x.DocumentId).ToList());
            }

            return;
        }
        catch (Exception ex)
        {
            // All failures, including the missing-callback exception thrown inside this try, are
            // only logged; no toast reaches the user.
            Logger.LogError("An error occurred while trying to recover a document: {Exception}", ex);
            return;
        }
        finally
        {
            LoadingDocuments = false;
        }
    }

    /// <summary>
    /// Repairs and re-queues only documents whose CanRecoverAndProcess flag is set; the
    /// per-document result decides which toast the user sees.
    /// </summary>
    protected async Task RecoverAndProcessFaultyDocuments()
    {
        try
        {
            LoadingDocuments = true;

            if (GetSelectedDocumentsCallBack == null)
            {
                throw new InvalidOperationException("Function GetSelectedDocumentsCallBack is required!");
            }

            var selectedDocumentsResult = await GetSelectedDocumentsCallBack();
            // Copied into a list so it can be counted and filtered.
            var selectedDocuments = selectedDocumentsResult.ToList();

            if (selectedDocuments.Count == 0)
            {
                return;
            }
            
            var recoverableDocuments = selectedDocuments
                .Where(d => d.CanRecoverAndProcess)
                .ToList();
            
            if (recoverableDocuments.Count == 0)
            {
                Toast?.ShowWarning("LET OP! U kunt alleen documenten repareren en verwerken wanneer de actie voor het document beschikbaar is.", "Foutieve documentselectie");
                return;
            }
            
            // Mixed selections go on with the eligible documents only, after a warning.
            if (recoverableDocuments.Count != selectedDocuments.Count)
            {
                Toast?.ShowWarning("LET OP! Niet alle geselecteerde documenten kunnen worden gerepareerd en verwerkt.", "Foutieve documentselectie");
            }

            LoadingDocuments = true;
            var response = await documentService.RecoverAndProcessFaultyDocument(
                recoverableDocuments.Select(x => x.DocumentId).ToList(),
                DossierId);

            await RefreshDocuments();
            AllChecked = false;
            // Compared against the number sent, not the number selected.
            ShowRecoverAndProcessResult(response, recoverableDocuments.Count);
            if (Logger.IsEnabled(LogLevel.Information))
            {
                Logger.LogInformation("Documents with ids: {DocumentId} have been repaired and offered for processing.", recoverableDocuments.Select(x => x.DocumentId).ToList());
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "An error occurred while trying to recover and process documents: {Exception}", ex);
            Toast?.ShowError("Het repareren en verwerken is mislukt. Probeer het nog eens.", "Repareren en verwerken mislukt");
        }
        finally
        {
            LoadingDocuments = false;
        }
    }

    /// <summary>
    /// Picks the result toast from how many returned process ids are not null: all of them gives
    /// success, some gives a count, none gives a warning.
    /// </summary>
    private void ShowRecoverAndProcessResult(ValidateDocumentsResponseDto result, int requestedDocumentCount)
    {
        // A null process map counts as zero processed. With five requested and three process ids,
        // the message reads 3 of 5.
        var processedDocuments = result.DocumentProcessIds?.Count(processId => processId.Value.HasValue) ?? 0;
        if(processedDocuments == requestedDocumentCount)
        {
            Toast?.ShowSuccess("Documenten gerepareerd en aangeboden voor verwerking.", "Aangeboden voor verwerking");
        }
        else if(processedDocuments > 0)
        {
            Toast?.ShowWarning($"{processedDocuments} van {requestedDocumentCount} documenten zijn gerepareerd en aangeboden voor verwerking. De overige documenten zijn gerepareerd, maar niet automatisch aangeboden.", "Deels aangeboden");
        }
        else
        {
            Toast?.ShowWarning("De documenten zijn gerepareerd, maar niet automatisch aangeboden voor verwerking.", "Niet aangeboden");
        }
    }
    
    /// <summary>
    /// Forwards to the anonymize service, which returns the validation URL and a process-id map for
    /// the group; defaults give ascending order with no sort field.
    /// </summary>
    private async Task<ValidateDocumentsResponseDto> ProcessDocuments(List<Guid> documentIds,  Guid groupId, bool orderAscending = true, string? orderByFieldName = null)
    {
        var response = await AnonymizeService.GetDocumentsManualValidationUrlAsync(DossierId, documentIds, groupId, orderAscending, orderByFieldName);

        return response;
    }
        
    /// <summary>
    /// Drives the shared loader: a null process or a zero total closes it and resets the state,
    /// otherwise it shows progress as a percentage of the total.
    /// </summary>
    public void SetProcess(int? process, int totalProcessingDocs)
    {
        if (!_isProcessing)
        {
            // Sets the loader text only when no run is active, so repeated progress updates keep
            // the text already shown.
            _loaderService.SetText("Bestanden worden geladen", "Sluit dit scherm niet!");
        }

        // A zero total is treated as closing, so the division below never divides by zero.
        if (process is null || totalProcessingDocs == 0)
        {
            // no process, closing loader
            _loaderService.UpdateProgress(null);
            _isProcessing = false;
            AllChecked = false;
            return;
        }
            
        _isProcessing = true;
        // Integer percentage truncated toward zero; process 1 of 3 shows 33, and process equal to
        // total shows 100.
        _loaderService.UpdateProgress(100 * process.Value / totalProcessingDocs);
    }
}
