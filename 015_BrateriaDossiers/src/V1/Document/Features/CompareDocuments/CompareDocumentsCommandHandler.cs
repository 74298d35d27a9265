/*
 * Compares the documents of one dossier for similarity and stores the results on the document
 * records. Handle validates the command and, when Elasticsearch is enabled, looks for a Hangfire
 * job already tagged with this dossier's CompareDocumentsDossierId parameter; it returns that
 * job's state, or enqueues ExecuteDocumentComparison and reports Queued. The background run asks
 * Elasticsearch for each document's similar documents and writes the pairwise scores through the
 * repository in both directions. It merges matching documents into shared group ids, kept in a
 * document-to-group dictionary. That dictionary and a cache of loaded entities then pass through
 * fixed steps that assign groups, drop single-member groups, clear unmatched documents and save
 * every cached entity.
 */
using Hangfire;
using Hangfire.Storage;
using Hangfire.Storage.Monitoring;
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Connectors.ElasticSearch.Models;
using Brateria.Connectors.ElasticSearch.Services;
using Brateria.Core.Settings;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Attributes;
using Brateria.Dossiers.Constants;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.DossierManager.Contracts.V1.Document.Command;
using Brateria.DossierManager.Contracts.V1.Document.Dto;
using System.Globalization;

namespace Brateria.Dossiers.V1.Document.Features.CompareDocuments;

internal sealed class CompareDocumentsCommandHandler :
    IRequestHandler<CompareDocumentsByDossierIdCommand, CompareDocumentsByDossierIdResponseDto>
{
    private readonly IElasticService _elasticService;
    private readonly IDocumentRepository _documentRepository;
    /// <summary>
    /// Read once from settings; when false, both Handle and ExecuteDocumentComparison return
    /// without calling Elasticsearch or Hangfire.
    /// </summary>
    private readonly bool _elasticEnabled;

    public CompareDocumentsCommandHandler(
        IElasticService elasticService,
        IDocumentRepository documentRepository,
        ElasticSearchSettings elasticSearchSettings)
    {
        _elasticService = elasticService;
        _documentRepository = documentRepository;
        _elasticEnabled = elasticSearchSettings.EnableElastic;
    }

    public async Task<CompareDocumentsByDossierIdResponseDto> Handle(CompareDocumentsByDossierIdCommand command, CancellationToken cancellationToken)
    {
        // The dossier id is needed both to find an existing job and to tag a new one, so a missing
        // DossierToCompare is rejected before either happens.
        if (command.DossierToCompare == null)
        {
            throw new RequiredPropertyIsNullException(nameof(CompareDocumentsByDossierIdCommand.DossierToCompare));
        }

        // With Elasticsearch disabled no job is looked up or scheduled, yet the response reports
        // Succeeded.
        if (!_elasticEnabled)
        {
            return new CompareDocumentsByDossierIdResponseDto { DossierId = command.DossierToCompare.DossierId, JobState = CompareDocumentsJobState.Succeeded };
        }

        // Either the state of a job already found for this dossier, or Queued for a newly enqueued
        // one.
        var state = await ScheduleCompareDocuments(
            command.DossierToCompare.DossierId);
        return new CompareDocumentsByDossierIdResponseDto { DossierId = command.DossierToCompare.DossierId, JobState = state };
    }

    [AutoDeleteAfterSuccess(0, 0, 0)]
    public async Task ExecuteDocumentComparison(int dossierId)
    {
        if (!_elasticEnabled)
        {
            return;
        }

        // The dossier id as invariant-culture text is passed as the routing id to every
        // Elasticsearch call and is parsed back to an int for the repository's similarity writes.
        var routingId = dossierId.ToString(CultureInfo.InvariantCulture);
        var elasticDocuments = await _elasticService.GetAllDocumentsAsync(routingId);

        // groups maps each document id to its current group id. docsToUpdate caches every entity
        // loaded or changed in this run, keyed by document id, so each document is fetched at most
        // once when found and saved once.
        var groups = new Dictionary<Guid, Guid>();
        var docsToUpdate = new Dictionary<Guid, Domain.Entities.Document>();

        // Order matters: groups must be final before ApplyGroupAssignments copies them onto the
        // entities. ApplyGroupCounts reads the SimilarityGroupId values set there, and
        // MarkLeftoverDocs adds its cleared documents to the cache before UpdateDocuments saves
        // it.
        await ProcessElasticDocs(routingId, elasticDocuments, groups, docsToUpdate);
        await EnsureAllGroupDocs(groups, docsToUpdate);
        ApplyGroupAssignments(groups, docsToUpdate);
        ApplyGroupCounts(groups, docsToUpdate);
        await MarkLeftoverDocs(dossierId, docsToUpdate);
        await UpdateDocuments(docsToUpdate);
    }

    /// <summary>
    /// One storage connection is used both to search existing jobs and to tag the new one. A match
    /// in any checked state stops a new job from being enqueued, including an earlier job that is
    /// still listed as succeeded or failed.
    /// </summary>
    private static async Task<CompareDocumentsJobState> ScheduleCompareDocuments(int dossierId)
    {
        using var conn = JobStorage.Current.GetConnection();

        var existingState = await GetCompareDocumentsJobState(dossierId, conn);

        if (existingState.HasValue)
        {
            return existingState.Value;
        }

        var jobId = BackgroundJob.Enqueue<CompareDocumentsCommandHandler>(handler =>
            handler.ExecuteDocumentComparison(dossierId));

        // GetCompareDocumentsJobState matches jobs on this parameter alone; a job without it is
        // never counted for any dossier.
        conn.SetJobParameter(jobId, "CompareDocumentsDossierId", dossierId.ToString(CultureInfo.InvariantCulture));

        return CompareDocumentsJobState.Queued;
    }

    /// <summary>
    /// Retrieves the current state of a compare documents job for the specified dossier by querying Hangfire storage.
    /// </summary>
    private static Task<CompareDocumentsJobState?> GetCompareDocumentsJobState(
        int dossierId,
        IStorageConnection conn)
    {
        // Lists are checked in the order enqueued, processing, succeeded, failed, and the first
        // match wins, so a dossier with both a failed and an enqueued job reports Enqueued. Each
        // list is requested in full, from 0 to int.MaxValue, and each job's parameter is read
        // separately. Null means no job matched, which makes the caller enqueue one.
        var monitoringApi = JobStorage.Current.GetMonitoringApi();
        var dossierIdString = dossierId.ToString(CultureInfo.InvariantCulture);

        // Check enqueued jobs
        var enqueuedJobs = monitoringApi.EnqueuedJobs("default", 0, int.MaxValue);
        // Only the "default" queue is searched for enqueued jobs.
        foreach (var job in enqueuedJobs)
        {
            // Ordinal comparison against the invariant-culture text, so dossier 42 matches only
            // the stored value "42".
            var storedDossierId = conn.GetJobParameter(job.Key, "CompareDocumentsDossierId");
            if (storedDossierId != null &&
                storedDossierId
                    .Equals(dossierIdString, StringComparison.Ordinal))
            {
                return Task.FromResult<CompareDocumentsJobState?>(
                    CompareDocumentsJobState.Enqueued);
            }
        }

        // Check processing jobs
        var processingJobs = monitoringApi.ProcessingJobs(0, int.MaxValue);
        foreach (var job in processingJobs)
        {
            var storedDossierId = conn.GetJobParameter(job.Key, "CompareDocumentsDossierId");
            if (storedDossierId != null &&
                storedDossierId
                    .Equals(dossierIdString, StringComparison.Ordinal))
            {
                return Task.FromResult<CompareDocumentsJobState?>(
                    CompareDocumentsJobState.Processing);
            }
        }

        // Check succeeded jobs
        var succeededJobs = monitoringApi.SucceededJobs(0, int.MaxValue);
        foreach (var job in succeededJobs)
        {
            var storedDossierId = conn.GetJobParameter(job.Key, "CompareDocumentsDossierId");
            if (storedDossierId != null &&
                storedDossierId
                    .Equals(dossierIdString, StringComparison.Ordinal))
            {
                return Task.FromResult<CompareDocumentsJobState?>(
                    CompareDocumentsJobState.Succeeded);
            }
        }

        // Check failed jobs
        var failedJobs = monitoringApi.FailedJobs(0, int.MaxValue);
        foreach (var job in failedJobs)
        {
            var storedDossierId = conn.GetJobParameter(job.Key, "CompareDocumentsDossierId");
            if (storedDossierId != null &&
                storedDossierId
                    .Equals(dossierIdString, StringComparison.Ordinal))
            {
                return Task.FromResult<CompareDocumentsJobState?>(
                    CompareDocumentsJobState.Failed);
            }
        }

        return Task.FromResult<CompareDocumentsJobState?>(default);
    }

    /// <summary>
    /// Each document with similar results gets a group, and each similar document's group is merged
    /// into it. Example: A is similar to B, so A gets g1 and B gets g2, which is relabelled to g1.
    /// C is then similar to B: C gets g3, and g1 is relabelled to g3, so A, B and C all end in g3.
    /// </summary>
    private async Task ProcessElasticDocs(
        string routingId,
        IEnumerable<ElasticDocument> elasticDocs,
        Dictionary<Guid, Guid> groups,
        Dictionary<Guid, Domain.Entities.Document>
            docsToUpdate)
    {
        foreach (var elasticDoc in elasticDocs)
        {
            var similarDocAResults = await _elasticService.GetSimilarDocumentsAsync(routingId, elasticDoc);

            // A document whose result list is empty gets no group entry and no entity lookup here.
            if (similarDocAResults is { Count: < 1 })
            {
                continue;
            }

            var parentGroup = GetOrCreateGroupId(groups, elasticDoc.DocumentId);

            var dbDocA = await GetDbDoc(docsToUpdate, elasticDoc.DocumentId);

            if (dbDocA is not null)
            {
                // HasSimilars set here is provisional; ApplyGroupAssignments and ApplyGroupCounts
                // recompute it from the final groups.
                dbDocA.HasSimilars = true;
            }

            if (similarDocAResults is null)
            {
                continue;
            }

            foreach (var similarityResult in similarDocAResults)
            {
                var docBGuid = similarityResult.DocBId;
                var docBGroup = GetOrCreateGroupId(groups, docBGuid);

                UnifyGroups(groups, parentGroup, docBGroup);

                var dbDocB = await GetDbDoc(docsToUpdate, docBGuid);

                if (dbDocB is not null)
                {
                    dbDocB.HasSimilars = true;
                }

                // Each score is stored in both directions, A to B and B to A. The calls run for
                // every reported pair, including when both documents report each other.
                await _documentRepository.UpdateDocumentSimilarities(
                    similarityResult.DocAId,
                    similarityResult.DocBId,
                    similarityResult.SimilarityScore,
                    int.Parse(routingId, CultureInfo.InvariantCulture));

                await _documentRepository.UpdateDocumentSimilarities(
                    similarityResult.DocBId,
                    similarityResult.DocAId,
                    similarityResult.SimilarityScore,
                    int.Parse(routingId, CultureInfo.InvariantCulture));
            }
        }
    }

    /// <summary>
    /// Loads any grouped document not yet cached, which here means one whose earlier fetch returned
    /// null. Documents the repository still cannot find are left out and are never saved.
    /// </summary>
    private async Task EnsureAllGroupDocs(
        Dictionary<Guid, Guid> groups,
        Dictionary<Guid, Domain.Entities.Document> docsToUpdate)
    {
        foreach (var docId in groups.Keys)
        {
            if (!docsToUpdate.ContainsKey(docId))
            {
                var doc = await _documentRepository.GetDocumentByIdAsync(docId);
                if (doc is not null)
                {
                    docsToUpdate[docId] = doc;
                }
            }
        }
    }

    /// <summary>
    /// Copies each cached document's final group id onto its entity. A cached document with no
    /// group entry loses its group and its HasSimilars flag.
    /// </summary>
    private static void ApplyGroupAssignments(
        Dictionary<Guid, Guid> groups,
        Dictionary<Guid, Domain.Entities.Document>
            docsToUpdate)
    {
        foreach (var (docId, doc) in docsToUpdate)
        {
            if (!groups.TryGetValue(docId, out var groupId))
            {
                doc.SimilarityGroupId = null;
                doc.HasSimilars = false;
                continue;
            }

            doc.SimilarityGroupId = groupId;
        }
    }

    private static void ApplyGroupCounts(
        Dictionary<Guid, Guid> groups,
        Dictionary<Guid, Domain.Entities.Document>
            docsToUpdate)
    {
        // Counts members per group id. For example, {A:g1, B:g1, C:g2} gives g1=2 and g2=1, so C
        // loses its group and HasSimilars while A and B keep theirs.
        var groupCounts = groups.Values.GroupBy(g => g)
            .ToDictionary(
                g => g.Key,
                g => g.Count());

        foreach (var doc in docsToUpdate.Values)
        {
            if (!doc.SimilarityGroupId.HasValue)
            {
                doc.HasSimilars = false;

                continue;
            }

            if (groupCounts.TryGetValue(doc.SimilarityGroupId.Value, out var count) && count == 1)
            {
                doc.HasSimilars = false;
                doc.SimilarityGroupId = null;

            }
            else
            {
                doc.HasSimilars = true;
            }
        }
    }

    private async Task MarkLeftoverDocs(
        int dossierId,
        Dictionary<Guid, Domain.Entities.Document>
            docsToUpdate)
    {
        // The dossier's documents returned by this query that were not cached in this run are
        // reset to no group and no similars. They are then cached so UpdateDocuments saves them
        // too.
        var allDocs = await _documentRepository.GetSimilarDocumentsByDossierIdAsync(dossierId);
        var updatedDocIds = docsToUpdate.Keys;
        // ToList materializes the filter before the loop adds entries to docsToUpdate, whose live
        // Keys collection the filter reads.
        var leftoverDocs = allDocs
            .Where(doc => !updatedDocIds.Contains(doc.Id))
            .ToList();

        foreach (var doc in leftoverDocs)
        {
            doc.HasSimilars = false;
            doc.SimilarityGroupId = null;
            docsToUpdate[doc.Id] = doc;
        }
    }

    /// <summary>
    /// Saves each cached entity with its own awaited repository call, one after another.
    /// </summary>
    private async Task UpdateDocuments(
        Dictionary<Guid, Domain.Entities.Document>
            docsToUpdate)
    {
        foreach (var doc in docsToUpdate.Values)
        {
            await _documentRepository.UpdateDocumentAsync(doc);
        }
    }

    /// <summary>
    /// A document gets a new random group id the first time it is seen and keeps it until
    /// UnifyGroups relabels it.
    /// </summary>
    private static Guid GetOrCreateGroupId(
        Dictionary<Guid, Guid> groups,
        Guid docId)
    {
        if (groups.TryGetValue(docId, out var group))
        {
            return group;
        }

        var newGroup = Guid.NewGuid();
        groups[docId] = newGroup;
        return newGroup;
    }

    /// <summary>
    /// Relabels every document in groupB with groupA by scanning the whole map, so each merge costs
    /// one pass over all grouped documents. The loop iterates a copy of the entries while the
    /// dictionary itself is rewritten.
    /// </summary>
    private static void UnifyGroups(
        Dictionary<Guid, Guid> groups,
        Guid groupA,
        Guid groupB)
    {
        if (groupA == groupB)
        {
            return; // already same group
        }

        // Merge all docs in groupB into groupA
        foreach (var kvp in groups.ToList())
        {
            if (kvp.Value == groupB)
            {
                groups[kvp.Key] = groupA;
            }
        }
    }

    /// <summary>
    /// Returns the cached entity, or loads and caches it. A null result is not cached, so a later
    /// lookup for the same id queries the repository again.
    /// </summary>
    private async Task<Domain.Entities.Document?> GetDbDoc(
        Dictionary<Guid, Domain.Entities.Document>
            docsToUpdate,
        Guid docId)
    {
        if (docsToUpdate.TryGetValue(docId, out var doc))
        {
            return doc;
        }

        var dbDoc = await _documentRepository.GetDocumentByIdAsync(docId);
        if (dbDoc is not null)
        {
            docsToUpdate[docId] = dbDoc;
        }

        return dbDoc;
    }
}
