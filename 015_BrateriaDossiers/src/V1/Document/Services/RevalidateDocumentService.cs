/*
 * Records a ReValidated activity for each requested document that is in the Validating state and
 * has both a manual validation URL and a process id. It neither changes nor stores the documents.
 * ReValidateAsync loads the documents with children, filters them through GetFailureFlags and
 * collects process ids and the first URL found. It throws if no URL was found, and then publishes
 * the activities. The returned result carries the collected process ids and URL.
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
internal sealed class RevalidateDocumentService : IRevalidateDocumentService
{
   private readonly ILogger<RevalidateDocumentService> _logger;
   private readonly IActivityService _activityService;
   private readonly IDocumentRepository _documentRepository;
   private readonly IDocumentStateService _documentStateService;
   private readonly List<DocumentState> _allowedValidationStates = [DocumentState.Validating];

   public RevalidateDocumentService(
      ILogger<RevalidateDocumentService> logger,
      IActivityService activityService,
      IDocumentRepository documentRepository,
      IDocumentStateService documentStateService)
   {
      _logger = logger;
      _activityService = activityService;
      _documentRepository = documentRepository;
      _documentStateService = documentStateService;
   }

   public async Task<RevalidateDocumentResult> ReValidateAsync(
      IReadOnlyCollection<Guid> documentIds, 
      int dossierId, 
      CancellationToken cancellationToken)
   {
      // The lookup is scoped to dossierId, and the loop handles every document the repository
      // returns for these ids.
      var documents = await _documentRepository.GetDocumentsByIdsIncludingChildren(documentIds, dossierId);
      var activityTuples = new List<(DocumentActivity, ReValidatedPayload)>();
      var processIds = new List<int>();

      Uri? manualValidationUrl = null;

      foreach (var document in documents)
      {
         // The state service supplies the state used both for the check and for the activity
         // payload.
         var currentState = await _documentStateService.GetState(document);

         var failureFlags = GetFailureFlags(currentState, document);

         // A rejected document is logged with its reasons and skipped, so it adds neither a
         // process id nor an activity.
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
         var newState = currentState;
         // Only the first non-null URL is kept. The null-forgiving access on ProcessId holds
         // because GetFailureFlags rejects documents without one.
         manualValidationUrl ??= document.ManualValidationUrl;
         processIds.Add(document.ProcessId!.Value);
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

      // If every document was skipped, none were found, or documentIds was empty, this throws
      // before anything is published.
      if (manualValidationUrl is null)
      {
         _logger.LogError("Validate document has failed for documents: {Documents}. Manual Validaton String Not set", string.Join(",", documentIds));
         throw new InvalidOperationException("Manual validation Url not set.");
      }

      _logger.LogInformation(
                "[DossierId={DossierId}] Successfully prepared documents for validation with id: {DocumentIds}.",
                dossierId,
                string.Join(",", documentIds));

      // DossierActivities are automatically saved by the PublishActivities method.
      await PublishActivities(activityTuples);

      // Process ids keep the order in which documents were returned. For example, three accepted
      // documents give three ids and one URL.
      return new RevalidateDocumentResult(processIds, manualValidationUrl);
   }

   /// <summary>
   /// Returns all reasons at once; an empty list means the document is accepted.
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
   /// An empty list returns without calling the activity service; otherwise each activity goes out
   /// paired with its payload.
   /// </summary>
   private async Task PublishActivities(IEnumerable<(DocumentActivity Activity, ReValidatedPayload Payload)> tuples)
   {
      var activitiesWithPayloads = tuples.ToList();

      if (activitiesWithPayloads.Count == 0)
         return;

      await _activityService.PublishActivities(
         activitiesWithPayloads.Select(t => (t.Item1, t.Item2))
      );
   }
}
