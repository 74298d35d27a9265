/*
 * Prepares Validating documents to be sent back for validation: it clears their process state,
 * stores them and publishes a ReValidated activity for each. RestoreAsync loads the requested
 * documents with children and filters each one through GetFailureFlags. It collects process ids
 * and the first manual validation URL, and throws if no URL was found. Documents are written
 * before activities are published, and the result carries the collected ids and URL.
 */
using System;
using Microsoft.Extensions.Logging;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;

namespace Brateria.Dossiers.V1.Document.Services;

[ScopedLifetime]
internal sealed class RestoreRevalidatedDocumentStateService : IRestoreRevalidatedDocumentStateService
{
   private readonly ILogger<RestoreRevalidatedDocumentStateService> _logger;
   private readonly IActivityService _activityService;
   private readonly IDocumentRepository _documentRepository;
   private readonly IDocumentStateService _documentStateService;
   private readonly List<DocumentState> _allowedValidationStates = [DocumentState.Validating];

   public RestoreRevalidatedDocumentStateService(
      ILogger<RestoreRevalidatedDocumentStateService> logger,
      IActivityService activityService,
      IDocumentRepository documentRepository,
      IDocumentStateService documentStateService)
   {
      _logger = logger;
      _activityService = activityService;
      _documentRepository = documentRepository;
      _documentStateService = documentStateService;
   }

   public async Task<RevalidateDocumentResult> RestoreAsync(
      IReadOnlyCollection<Guid> documentIds,
      int dossierId,
      CancellationToken cancellationToken)
   {
      // The lookup is scoped to dossierId, and the loop works on every document the repository
      // returns for these ids.
      var documents = await _documentRepository.GetDocumentsByIdsIncludingChildren(documentIds, dossierId);
      var activityTuples = new List<(DocumentActivity, ReValidatedPayload)>();
      var restoredDocuments = new List<Domain.Entities.Document>();
      var processIds = new List<int>();

      Uri? manualValidationUrl = null;

      foreach (var document in documents)
      {
         // The state comes from the state service rather than document.State, and the two can
         // differ. The activity records this value as the old state and the stored value as the
         // new state.
         var currentState = await _documentStateService.GetState(document);

         var failureFlags = GetFailureFlags(currentState, document);

         // A rejected document is only logged and skipped: it is not updated, and its process id
         // and URL are not collected.
         if (failureFlags.Count > 0)
         {
            _logger.LogWarning(
                            "Document with Id:{DocumentId} not revalidated due to the following reasons: {FailureFlags}",
                            document.DocumentId,
                            failureFlags);
            continue;
         }

         // We store the same async state because we don't want to update the state here.
         // The state will be updated asynchronously by the ProcessStateHandler to ensure that the state is not updated when it's being revalidated for instance because a new revision is created.
         var newState = document.State;
         // We need to set the process state to null to avoid that the state is set to the Validating state again.
         // This prevents the validation result to be ignored by the ProcessStateHandler.
         manualValidationUrl ??= document.ManualValidationUrl;
         // The null-forgiving access holds because GetFailureFlags rejects documents with no
         // process id. Process ids keep document order, and only the first non-null URL is kept.
         processIds.Add(document.ProcessId!.Value);
         document.ProcessState = null;
         restoredDocuments.Add(document);
         var activity = new DocumentActivity()
         {
            DossierId = document.DossierId,
            DocumentId = document.Id,
            TimeStamp = DateTime.UtcNow,
            Type = DocumentActivityType.ReValidated,
         };

         var payload = new ReValidatedPayload(
                 oldState: currentState,
                 newState: newState,
                 processId: document.ProcessId.Value);

         activityTuples.Add((activity, payload));
      }

      // Reached when every document was skipped, none were returned, or documentIds was empty. The
      // throw comes before any update or publish, so nothing is written.
      if (manualValidationUrl is null)
      {
         _logger.LogError("Validate document has failed for documents: {Documents}. Manual Validaton String Not set", string.Join(",", documentIds));
         throw new InvalidOperationException("Manual validation Url not set.");
      }

      _logger.LogInformation(
                "[DossierId={DossierId}] Successfully prepared documents for validation with id: {DocumentIds}.",
                dossierId,
                string.Join(",", documentIds));

      // DossierActivities are automatically saved by the PublishActivities method. Here we just need to update the documents.
      await _documentRepository.UpdateDocumentsAsync(restoredDocuments);
      // This runs after the documents are stored, so the cleared process states are saved before
      // any activity is published.
      await PublishActivities(activityTuples);

      return new RevalidateDocumentResult(processIds, manualValidationUrl);
   }

   /// <summary>
   /// Collects every reason a document can't be revalidated instead of stopping at the first. For
   /// example, a document in another state with no process id yields two flags.
   /// </summary>
   private List<string> GetFailureFlags(
        DocumentState currentState,
        Domain.Entities.Document document)
   {
      var failureFlags = new List<string>();

      if (!_allowedValidationStates.Contains(currentState))
      {
         failureFlags.Add($"State '{currentState}' is not valid.");
      }

      if (document.ManualValidationUrl is null)
      {
         failureFlags.Add("No manual validation URL");
      }

      if (document.ProcessId is null)
      {
         failureFlags.Add("No process Id.");
      }

      return failureFlags;
   }

   /// <summary>
   /// Skips the activity service when nothing was collected; otherwise it passes each activity
   /// paired with its payload.
   /// </summary>
   private async Task PublishActivities(       IEnumerable<(DocumentActivity Activity, ReValidatedPayload Payload)> tuples)
   {
      var activitiesWithPayloads = tuples.ToList();

      if (activitiesWithPayloads.Count == 0)
         return;

      await _activityService.PublishActivities(
         activitiesWithPayloads.Select(t => (t.Item1, t.Item2))
      );
   }
}
