/*
 * Code-behind for a Blazor action bar over a dossier's e-mail table that runs bulk actions on the
 * e-mails currently selected in the parent. Each action reads the selection through
 * GetSelectedEmailsCallBack when it runs and filters it by DocumentState and IsRemoved. It then
 * calls the document or anonymize service, or a parent callback, and most paths finish by asking
 * the parent to reload through RefreshEmailsCallBack. Long runs report progress through SetProcess
 * on the shared LoaderService, and the two validation actions leave the page for a manual
 * validation URL that carries an escaped return URL to the current page.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Logging;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Common.Components.Loader;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;
using Brateria.DossierManager.Portal.Core.Documents.Services;
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;
using Brateria.DossierManager.Portal.Core.EmailCluster.ViewModels;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.Core.Anonymize.Services;

namespace Brateria.DossierManager.Portal.EmailCluster.Components;

public sealed partial class EmailTableActionBar
{
    /// <summary>
    /// Set true while a bulk action is working and set back to false when it finishes, returns
    /// early or handles a caught failure.
    /// </summary>
    private bool _loadingEmails;

    /// <summary>
    /// Passed to every document and anonymize service call here, and set on the shared
    /// DialogService while the subset dialog loads.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public int DossierId { get; set; }

    [Inject]
    // ReSharper disable once UnusedAutoPropertyAccessor.Local
    private ILogger<EmailTableActionBar> Logger { get; set; } = null!;

    /// <summary>
    /// The parent's reload of the e-mail list, awaited after each action that changes documents;
    /// RefreshEmails throws InvalidOperationException when it is null.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public Func<Task>? RefreshEmailsCallBack { get; set; }

    /// <summary>
    /// Called at the moment an action runs, so it sees the selection at that time; CheckForDeletion
    /// calls it again after the confirmation dialog closes.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public Func<IReadOnlyCollection<EmailViewModel>>? GetSelectedEmailsCallBack { get; set; }

    /// <summary>
    /// Receives the selected document IDs plus a permanent-delete flag; the only call in this class
    /// passes false.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public EventCallback<(IEnumerable<Guid> documentIds, bool permanentDelete)> RemoveDocumentsCallback { get; set; }

    [Parameter]
    [EditorRequired]
    public EventCallback<IEnumerable<Guid>> HardDeleteDocumentsCallback { get; set; }

    /// <summary>
    /// Every message goes through the null-conditional operator, so with no toast bound the actions
    /// still run and their messages are skipped.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public RenviRo? Toast { get; set; }

    [Inject]
    // ReSharper disable once UnusedAutoPropertyAccessor.Local
    private NavigationManager NavigationManager { get; set; } = null!;

    [Inject]
    private IDocumentService _documentService { get; init; } = null!;

    [Inject]
    private DialogService _dialogService { get; set; } = null!;

    [Inject]
    private IAnonymizeService _anonymizeService { get; init; } = null!;

    [CascadingParameter]
    private Task<AuthenticationState>? AuthenticationStateTask { get; set; }

    [Inject]
    private LoaderService _loaderService { get; init; } = null!;

    /// <summary>
    /// True while a counted progress run is active, so SetProcess sets the loader text only at the
    /// start of a run.
    /// </summary>
    private bool _isProcessing { get; set; }

    [Inject]
    public required IJSRuntime JSRuntime { get; set; }

    [Parameter]
    [EditorRequired]
    public bool IsGraph { get; set; }

    [Parameter]
    [EditorRequired]
    public IReadOnlyCollection<EmailViewModel> Emails { get; set; } = null!;

    [Parameter]
    public EventCallback ShowCreateExportDialogCallBack { get; set; }

    /// <summary>
    /// Does nothing on an empty selection; otherwise sets DossierId on the shared DialogService,
    /// loads the selected document IDs into the subset dialog, and clears DossierId to null once
    /// loading finishes.
    /// </summary>
    private async Task ShowAddEmailsToSubsetDialog()
    {
        if (_dialogService.AddDocumentsToSubsetDialog == null)
        {
            throw new InvalidOperationException("Ref to AddDocumentsToSubsetDialog is required!");
        }

        if (GetSelectedEmailsCallBack == null)
        {
            throw new InvalidOperationException("Function GetSelectedDocumentsCallBack is required!");
        }

        var documents = GetSelectedEmailsCallBack();
        if (documents.Count == 0)
        {
            return;
        }

        // Set the DossierId and select the documentIds for the Dialog.
        _dialogService.DossierId = DossierId;
        _dialogService.AddDocumentsToSubset(true);

        await _dialogService.AddDocumentsToSubsetDialog.LoadDocuments(documents.Select(d => d.DocumentId).ToList());

        _dialogService.DossierId = null;
    }

    private async Task ShowCreateExportDialog()
    {
        await ShowCreateExportDialogCallBack.InvokeAsync();
    }

    /// <summary>
    /// Invokes the page's refreshTooltips JavaScript function once, after the first render, when
    /// the bar's elements exist in the DOM.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await JSRuntime.InvokeVoidAsync("refreshTooltips");
        }
    }

    /// <summary>
    /// The outer catch only writes the message to the console, including the exception for a
    /// missing selection callback. The inner catch turns a service failure into an error toast, and
    /// in that case the list is not refreshed.
    /// </summary>
    private async Task RestoreDocuments()
    {
        try
        {
            if (GetSelectedEmailsCallBack == null)
            {
                throw new InvalidOperationException("Function GetSelectedDocumentsCallBack is required!");
            }
            var documents = GetSelectedEmailsCallBack();
            if (documents.Count == 0)
            {
                return;
            }

            if (documents.Count > 0)
            {
                // keepDelete is true when no selected document is removed, so a selection without
                // any removed document is rejected with an error toast.
                var keepDelete = !documents.Any(d => d.IsRemoved);
                if (keepDelete)
                {
                    Toast?.ShowError("Alleen documenten met de status 'Verwijderd' kunnen worden hersteld. Herstellen mislukt.", "Foutieve documentselectie.");
                    return;
                }
            }

            try
            {
                // Use DocumentService to restore the documents
                await _documentService.RestoreDocuments(documents.Where(d => d.IsRemoved == true).Select(d => d.DocumentId).ToList(), DossierId);

                Toast?.ShowSuccess("Het herstellen van de documenten is gelukt.", "Documenten herstellen gelukt.");

                var keepList = documents.Any(d => d.IsRemoved == false);
                if (keepList)
                {
                    Toast?.ShowWarning("Alleen documenten met de status 'Verwijderd' kunnen worden hersteld. Niet alle documenten worden hersteld.", "Foutieve documentselectie.");
                }

                await RefreshEmails();
            }
            catch (Exception)
            {
                Toast?.ShowError("Het herstellen van de documenten is mislukt. Probeer het nog eens.",
                    "Documenten herstellen mislukt");
            }
        }
        catch (Exception exception)
        {
            Console.WriteLine($"An error occurred while trying to recover a document: {exception.Message}");
        }
    }

    /// <summary>
    /// Sends every selected ID without checking state or IsRemoved. A failure is only logged, with
    /// no toast, and the finally block clears the loading flag on the empty-selection return as
    /// well.
    /// </summary>
    private async Task RecoverFaultyDocuments()
    {
        try
        {
            _loadingEmails = true;
            if (GetSelectedEmailsCallBack == null)
            {
                throw new InvalidOperationException("Function GetSelectedDocumentsCallBack is required!");
            }
            var documents = GetSelectedEmailsCallBack();
            if (documents.Count == 0)
            {
                return;
            }

            await _documentService.RecoverFaultyDocument(documents.Select(x => x.DocumentId).ToList(), DossierId);
            await RefreshEmails();
        }
        catch (Exception e)
        {
            Logger.LogError("An error occurred while trying to recover a document: {Exception}", e);
        }
        finally
        {
            _loadingEmails = false;
        }
    }

    private async Task ShowDeleteDocumentsDialog()
    {
        try
        {
            if (GetSelectedEmailsCallBack == null)
            {
                throw new InvalidOperationException("Function GetSelectedDocumentsCallBack is required!");
            }

            var documents = GetSelectedEmailsCallBack();
            if (documents.Count == 0)
            {
                return;
            }

            // Only DocumentState.Locked triggers the longer warning text; deletion is still
            // offered after it.
            var deleteStates = new[] { DocumentState.Locked };

            // Both branches go through the same confirmation in CheckForDeletion; the argument
            // only adds text to the question.
            if (documents.Any(d => deleteStates.Contains(d.State)))
            {
                // Show warning
                await CheckForDeletion("LET OP! U kunt op dit moment geen documenten verwijderen die de status 'Ongeldig', 'Vergrendeld', 'Te valideren', 'Niet Gefaald' of 'Onbekend' hebben. <br />Dit hebben een of meerdere van de door u geselecteerde documenten.");
            }
            else
            {
                await CheckForDeletion();
            }
        }
        catch (Exception exception)
        {
            Console.WriteLine($"An error occurred while trying to delete a document: {exception.Message}");
        }
    }

    /// <summary>
    /// Only an explicit true from the alert proceeds; false or null cancels without touching the
    /// list.
    /// </summary>
    private async Task CheckForDeletion(string? additionalMessage = null)
    {
        bool? result;

        if (additionalMessage == null)
        {
            result = await _dialogService.AlertDialog.Show("Weet u zeker dat u deze documenten wilt verwijderen?");
        }
        else
        {
            // The extra text is appended to the standard question, and a second line is passed as
            // the dialog's detail.
            result = await _dialogService.AlertDialog.Show($"Weet u zeker dat u deze documenten wilt verwijderen? {additionalMessage}", "De status van het document wordt op verwijderd gezet.");
        }

        if (result == true)
        {
            // The flag is cleared again on the empty selection and after the delete and refresh.
            _loadingEmails = true;

            if (GetSelectedEmailsCallBack == null)
            {
                throw new InvalidOperationException("Function GetSelectedDocumentsCallBack is required!");
            }
            // Reads the selection a second time after the user confirms, so the IDs sent are the
            // ones selected when the dialog closed.
            var documents = GetSelectedEmailsCallBack();
            if (documents.Count == 0)
            {
                _loadingEmails = false;
                return;
            }

            // The IDs go out as a deferred LINQ query over the selection read just above, with
            // permanentDelete set to false.
            await RemoveDocumentsCallback.InvokeAsync((documents.Select(d => d.DocumentId), false));

            await RefreshEmails();
            _loadingEmails = false;
        }
    }

    /// <summary>
    /// Queues documents one at a time through AnonymizeDocument. More than 50 selected documents
    /// are refused before any filtering. For example, 51 selected gives a warning and nothing is
    /// sent.
    /// </summary>
    private async Task AnonymizeEmails()
    {
        if (GetSelectedEmailsCallBack == null)
        {
            throw new InvalidOperationException("Function GetSelectedDocumentsCallBack is required!");
        }

        if (GetSelectedEmailsCallBack == null)
        {
            throw new InvalidOperationException("Function RefreshDocumentsCallBack is required!");
        }

        var selectedDocuments = GetSelectedEmailsCallBack();
        if (selectedDocuments.Count == 0)
        {
            return;
        }

        if (selectedDocuments.Count > 50)
        {
            Toast?.ShowWarning("LET OP! U kunt maximaal 50 documenten tegelijk herstellen uit de status 'In gebruik'. Pas uw selectie aan.",
                "Foutieve documentselectie");
            return;
        }

        var invalidDocumentStates = new List<DocumentState> { DocumentState.Validating, DocumentState.ValidationReady, DocumentState.Locked };
        var allowedDocumentStates = new List<DocumentState> { DocumentState.New };

        // Stops when every selected document is removed or in Validating, ValidationReady or
        // Locked.
        if (selectedDocuments.All(d => invalidDocumentStates.Contains(d.State) || d.IsRemoved == true))
        {
            Toast?.ShowWarning("LET OP! U kunt alleen documenten in de wachtrij zetten met de status 'Nieuw'. Geen van de geselecteerde documenten heeft deze status.",
                "Foutieve documentselectie");
            return;
        }

        // A mixed selection only warns and continues; the filter below decides what is sent.
        if (selectedDocuments.Any(d => invalidDocumentStates.Contains(d.State) || d.IsRemoved == true))
        {
            Toast?.ShowWarning("LET OP! U kunt alleen documenten in de wachtrij zetten met de status 'Nieuw'. Hierdoor worden niet alle door u geselecteerde documenten in de wachtrij geplaatst.",
                "Foutieve documentselectie");
        }

        _loadingEmails = true;

        var successMessage = "Documenten in wachtrij geplaatst";
        // Only documents in state New that are not removed are queued. For example, ten selected
        // with four New and six Locked sends four calls, and progress goes 0, 25, 50, 75, 100.
        var filteredDocuments = selectedDocuments.Where(x => x.State == DocumentState.New && x.IsRemoved == false).ToList();

        var total = filteredDocuments.Count;
        var processCounter = 0;
        // If no document passes the filter, total is 0, and SetProcess ends the progress run
        // instead of dividing by zero.
        SetProcess(processCounter, total);

        try
        {
            foreach (var document in filteredDocuments)
            {
                // Calls are awaited one by one, so the first exception stops the loop, and the
                // documents before it stay queued.
                await _documentService.AnonymizeDocument(document.DocumentId, DossierId);

                processCounter++;
                SetProcess(processCounter, total);
            }
        }
        catch (Exception)
        {
            // On failure the flag and progress are reset and the list is refreshed, so the table
            // shows the documents already queued.
            Toast?.ShowError("Er is een fout opgetreden tijdens het plaatsen van documenten in de wachtrij.", "Er is een fout opgetreden.");
            _loadingEmails = false;
            SetProcess(null, total);
            await RefreshEmails();
            return;
        }

        await RefreshEmails();

        SetProcess(null, total);

        Toast?.ShowSuccess(successMessage, "In wachtrij geplaatst");
        _loadingEmails = false;
    }

    /// <summary>
    /// Shared reload step; the actions here call it after their work so the table shows new states.
    /// </summary>
    private async Task RefreshEmails()
    {
        if (RefreshEmailsCallBack == null)
        {
            throw new InvalidOperationException("Function RefreshEmailsCallBack is required!");
        }

        await RefreshEmailsCallBack();
    }
    /// <summary>
    /// Needs at least one selected document in state Validating. Removed documents and other states
    /// are dropped after a warning. One service call covers all remaining IDs and returns one
    /// validation URL and the process IDs.
    /// </summary>
    private async Task ReValidateEmails()
    {
        if (GetSelectedEmailsCallBack == null) throw new InvalidOperationException("Function GetSelectedEmailsCallBack is required!");
        if (RefreshEmailsCallBack == null) throw new InvalidOperationException("Function RefreshEmailsCallBack is required!");

        var selectedEmails = GetSelectedEmailsCallBack().ToList();
        if (selectedEmails.Count == 0) return;

        var invalidDocumentStates = new List<DocumentState> { DocumentState.New, DocumentState.Locked, DocumentState.ValidationReady };
        var allowedDocumentStates = new List<DocumentState> { DocumentState.Validating };

        if (!selectedEmails.Any(d => allowedDocumentStates.Contains(d.State)))
        {
            Toast?.ShowWarning("LET OP! U kunt alleen de toverstaf gebruiken bij documenten met de status 'In Gebruik'. Geen van de geselecteerde documenten hebben deze status.", "Foutieve documentselectie");
            return;
        }

        if (selectedEmails.Any(d => !allowedDocumentStates.Contains(d.State) || d.IsRemoved))
        {
            Toast?.ShowWarning("LET OP! U kunt alleen de toverstaf gebruiken bij documenten met de status 'In Gebruik'. Hierdoor worden niet alle door u geselecteerde documenten naar het validatiescherm gestuurd.", "Foutieve documentselectie");

            selectedEmails = selectedEmails.Where(d => !d.IsRemoved).Where(x => allowedDocumentStates.Contains(x.State)).ToList();
        }


        _loadingEmails = true;

        try
        {
            var reValidateDocumentsResponse = await _anonymizeService.GetDocumentManualReValidationUrlAsync(DossierId, selectedEmails.Select(x => x.DocumentId).ToList());

            if (reValidateDocumentsResponse.ManualValidationUrl == null) throw new InvalidOperationException("Ref to ManualValidationUrl is required!");
            var documentsProcessIds = reValidateDocumentsResponse.ProcessIds;
            var manualValidationUrl = reValidateDocumentsResponse.ManualValidationUrl.ToString();

            // The current page URI is escaped with Uri.EscapeDataString so it can travel as the
            // returnurl query value.
            var returnUrl = Uri.EscapeDataString(NavigationManager.Uri);
            manualValidationUrl += $"?app=dossiermanager&returnurl={returnUrl}";

            // Process IDs are joined with hyphens, so two IDs a and b become processids=a-b.
            var processIdsString = string.Join("-", documentsProcessIds);
            manualValidationUrl += $"&processids={processIdsString}";

            _loadingEmails = false;

            // After navigation is requested, the success toast and the refresh at the end still
            // run.
            NavigationManager.NavigateTo(manualValidationUrl, false);

            Toast?.ShowSuccess("Documenten klaar gezet voor validatie.", "Success");
        }
        catch (Exception)
        {
            // A failure to get the URL, including a missing ManualValidationUrl, lands here and
            // only shows an error; the list is still refreshed below.
            Toast?.ShowError("Er is iets fout gegaan tijdens het openen van sommige van de documenten", "Er is een fout opgetreden");
        }

        _loadingEmails = false;
        await RefreshEmails();
    }

    /// <summary>
    /// Asks for a validation URL per document, with one groupId shared by the whole run. Failed
    /// documents are collected and reported, and then the browser goes to the first URL received
    /// plus that groupId.
    /// </summary>
    private async Task ValidateEmails()
    {
        if (GetSelectedEmailsCallBack == null) throw new InvalidOperationException("Function GetSelectedDocumentsCallBack is required!");
        if (RefreshEmailsCallBack == null) throw new InvalidOperationException("Function RefreshEmailsCallBack is required!");

        var selectedEmails = GetSelectedEmailsCallBack().ToList();
        if (selectedEmails.Count == 0) return;

        var allowedDocumentStates = new List<DocumentState> { DocumentState.ValidationReady };

        // A document counts as validatable when its state is ValidationReady, or when it is
        // removed and its OriginalState was ValidationReady.
        bool IsValidatable(EmailViewModel d) => allowedDocumentStates.Contains(d.State) || (d.IsRemoved && allowedDocumentStates.Contains(d.OriginalState));

        if (!selectedEmails.Any(IsValidatable))
        {
            Toast?.ShowWarning("LET OP! U kunt alleen documenten valideren die de status 'Klaar voor validatie', 'Uitgesteld' of 'Klaar' hebben. Geen van de geselecteerde documenten heeft een van deze statussen.", "Foutieve documentselectie");
            return;
        }

        if (selectedEmails.Any(d => !IsValidatable(d)))
        {
            Toast?.ShowWarning("LET OP! U kunt alleen documenten valideren die de status 'Klaar voor validatie', 'Uitgesteld' of 'Klaar' hebben.  Hierdoor worden niet alle door u geselecteerde documenten naar het validatiescherm gestuurd.", "Foutieve documentselectie");
        }

        _loadingEmails = true;

        var firstDone = false;

        var manualValidationUri = "";
        var _failedDocumentIds = new List<(Guid, int)>();

        // The total counts every selected e-mail. Non-validatable ones advance the counter without
        // a service call, while failed ones skip the increment. For example, four selected with
        // one failing ends at 3 of 4, which is 75.
        var total = selectedEmails.Count;
        var groupId = Guid.NewGuid();

        var processCounter = 0;
        SetProcess(processCounter, total);

        foreach (var document in selectedEmails)
        {
            if (IsValidatable(document))
            {
                try
                {
                    var reValidateDocumentsResponseDto = await _anonymizeService.GetDocumentManualValidationUrlAsync(DossierId, document.DocumentId, groupId);

                    // Only the first non-null URL is kept; later responses just register their
                    // document under the same groupId.
                    if (firstDone == false && reValidateDocumentsResponseDto.ManualValidationUrl != null)
                    {
                        manualValidationUri = reValidateDocumentsResponseDto.ManualValidationUrl.ToString();
                        firstDone = true;
                    }
                    else if (reValidateDocumentsResponseDto.ManualValidationUrl == null)
                    {
                        SetProcess(null, total);
                        _loadingEmails = false;
                        return;
                    }

                    // A response without DocumentProcessIds values also ends the method
                    // immediately, in the same way.
                    if (reValidateDocumentsResponseDto.DocumentProcessIds?.Values == null)
                    {
                        _loadingEmails = false;
                        SetProcess(null, total);
                        return;
                    }
                }
                catch (Exception)
                {
                    // The ID is kept for logging and the DossierDocumentNumber for the toast; the
                    // loop moves on to the next document.
                    _failedDocumentIds.Add((document.DocumentId, document.DossierDocumentNumber));
                    continue;
                }
            }

            processCounter++;
            SetProcess(processCounter, total);
        }

        if (firstDone)
        {
            // Partial failure: the IDs are logged, and the warning lists the document numbers of
            // the failed documents.
            if (_failedDocumentIds.Count > 0 && _failedDocumentIds.Count != selectedEmails.Count)
            {
                Logger.LogError("An exception occurred while trying to validate documents, with Ids: {Ids}", string.Join(",", _failedDocumentIds.Select(x => x.Item1)));
                Toast?.ShowWarning("Er is iets fout gegaan tijdens het openen van sommige van de documenten: " + string.Join(",", _failedDocumentIds.Select(x => x.Item2)) + ".", "Er is een fout opgetreden");
            }
            var returnUrl = Uri.EscapeDataString(NavigationManager.Uri);
            manualValidationUri += $"?app=dossiermanager&returnurl={returnUrl}";

            // The shared groupId is the only run identifier added to the URL here, unlike
            // ReValidateEmails, which passes process IDs.
            manualValidationUri += $"&groupId={groupId}";

            _loadingEmails = false;
            // When every validatable e-mail failed, firstDone stays false and this block is
            // skipped; the branch below shows the error in that case.
            if (_failedDocumentIds.Count == selectedEmails.Count)
            {
                Toast?.ShowError("Er is iets fout gegaan tijdens het openen van sommige van de documenten, geen documenten kunnen worden gevalideerd.", "Er is een fout opgetreden.");
            }

            if (_failedDocumentIds.Count == 0)
            {
                Toast?.ShowSuccess("Documenten klaar gezet voor validatie.", "Success");
            }

            // Waits one second after the toast before navigating away.
            await Task.Delay(1000);
            NavigationManager.NavigateTo(manualValidationUri, false);
        }
        else if (_failedDocumentIds.Count > 0)
        {
            Logger.LogError("An exception occurred while trying to validate documents, with Ids: {Ids}", string.Join(",", _failedDocumentIds.Select(x => x.Item1)));
            Toast?.ShowError("Er is iets fout gegaan tijdens het openen van sommige van de documenten, geen documenten kunnen worden gevalideerd.", "Er is een fout opgetreden.");
        }

        SetProcess(null, total);
        _loadingEmails = false;
        // Called directly because the null check at the start has already passed.
        await RefreshEmailsCallBack.Invoke();
    }

    /// <summary>
    /// Passing null, or a total of 0, hides the progress and ends the run. Any other value sets the
    /// percentage with integer division, so 1 of 3 gives 100 * 1 / 3 = 33.
    /// </summary>
    public void SetProcess(int? process, int totalProcessingDocs)
    {
        // The loader text is set whenever no run is active, so the first call of each run labels
        // the loader.
        if (!_isProcessing)
        {
            _loaderService.SetText("Bestanden worden geladen", "Sluit dit scherm niet!");
        }

        if (process is null || totalProcessingDocs == 0)
        {
            _loaderService.UpdateProgress(null);

            _isProcessing = false;
            return;
        }

        _isProcessing = true;

        var progress = 100 * process / totalProcessingDocs;
        _loaderService.UpdateProgress((int)progress);
    }
}
