/*
 * Restores removed documents and records a Restore activity for each one, carrying its state
 * before and after. Restore reads the documents, keeps their states by Id, asks the repository to
 * restore them, reads them again and hands both results to PublishActivities. The two reads must
 * come before and after the restore call, since the old states can only be captured before it.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Domain.Abstractions;
using DocumentActivityType = Brateria.Dossiers.Domain.Enums.DocumentActivityType;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;
using Microsoft.Extensions.Logging;

namespace Brateria.Dossiers.V1.Document.Services;

[ScopedLifetime]
public class DocumentRestoreService(
    IDocumentRepository repository,
    IActivityService activityService,
    ILogger<DocumentRestoreService> logger) : IDocumentRestoreService
{
    private readonly IDocumentRepository _repository = repository;
    private readonly IActivityService _activityService = activityService;
    private readonly ILogger<DocumentRestoreService> _logger = logger;

    public async Task Restore(List<Guid> documentIds, int dossierId)
    {
        // Get all documents (including removed) so we can capture their old state
        var beforeDocs = await _repository.GetDocumentsByIdsIncludingFiles(documentIds, dossierId, null, true);
        // ToDictionary throws if the first read returns two documents with the same Id.
        var beforeStates = beforeDocs.ToDictionary(d => d.Id, d => d.State);

        // Restore them
        await _repository.RestoreDocumentsAsync(documentIds, dossierId);

        // Get restored documents (now active)
        var restoredDocuments = await _repository.GetDocumentsByIdsIncludingFiles(documentIds, dossierId, null, true);

        // The joined ids come from the request list, so ids that were not restored are logged too.
        string documentIdString = string.Join(",",
            documentIds.Select(g =>
            {
                return g.ToString();
            })
        );

        _logger.LogInformation("[DossierId={DossierId}] Succesfully restored documents. {DocumentIds}", dossierId, documentIdString);

        await PublishActivities(restoredDocuments, beforeStates);
    }

    private async Task PublishActivities(ICollection<Domain.Entities.Document> restoredDocuments, Dictionary<Guid, Domain.Enums.DocumentState> beforeStates)
    {
        // Nothing is published when the second read returns null or no documents.
        if (restoredDocuments is null || restoredDocuments.Count == 0)
            return;

        var activities = restoredDocuments.Select(doc =>
        {
            // A document missing from the first read uses its current state for both old and new,
            // so its payload shows no change.
            var oldState = beforeStates.TryGetValue(doc.Id, out var state) ? state : doc.State;

            var activity = new DocumentActivity
            {
                DossierId = doc.DossierId,
                DocumentId = doc.Id,
                TimeStamp = DateTime.UtcNow,
                Type = DocumentActivityType.Restore,
            };

            var payload = new RestoredPayload(
                oldState: oldState,
                newState: doc.State
            );

            return (activity, payload);
        }).ToList();

        if (activities.Count == 0)
            return;

        await _activityService.PublishActivities(activities);
    }
}
