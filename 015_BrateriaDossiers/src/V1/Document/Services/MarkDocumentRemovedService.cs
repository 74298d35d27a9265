/*
 * Marks a set of documents in a dossier as removed, together with every document below them in the
 * parent/child tree, and then publishes one MarkRemoved activity per removed document. The public
 * entry points only differ in the caller check: the user path needs tenant and user claims and
 * looks the dossier up under that tenant first, while the system path goes straight to the shared
 * core. The core optionally detaches children that are not themselves being removed, collects
 * descendants, writes the removal in one repository call, then reads the removed rows back to
 * build the activities.
 */
namespace Brateria.Dossiers.V1.Document.Services;

using Abstractions;
using Common.Crosscutting.Attributes.ServiceLifetime;
using Common.Crosscutting.Exceptions;
using Core.Providers;
using Domain.Abstractions;
using Domain.Activities.Document.Payloads.V1;
using Domain.Entities;
using Domain.Enums;
using Microsoft.Extensions.Logging;

[ScopedLifetime]
public class MarkDocumentRemovedService(
    IDocumentRepository repository,
    IDossierRepository dossierRepository,
    IDetachService detachService,
    IActivityService activityService,
    IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider,
    ILogger<MarkDocumentRemovedService> logger) : IMarkDocumentRemovedService
{
    /// <summary>
    /// User-facing entry point; the claims check and dossier lookup run before any document is
    /// touched.
    /// </summary>
    public async Task MarkRemoved(List<Guid> documentIds, int dossierId, string refusalGround, string comment,
        bool detachChildren)
    {
        var customClaims = authenticatedCustomClaimsProvider.GetUserClaims();
        // Both claims must be present; a caller missing either one gets
        // UnauthorizedAccessException and nothing is removed.
        if (customClaims is { VirtualTenantId: not null, UserExternalId: not null })
        {
            // The lookup is scoped by the caller's virtual tenant id; its returned dossier is not
            // kept.
            await dossierRepository.GetDossierByIdAsync(customClaims.VirtualTenantId.Value, dossierId);
        }
        else
        {
            throw new UnauthorizedAccessException();
        }

        await MarkRemovedCore(documentIds, dossierId, refusalGround, comment, detachChildren);
    }

    /// <summary>
    /// Performs no claims check or dossier lookup, so it also works when no user is authenticated.
    /// </summary>
    public async Task MarkRemovedAsSystem(List<Guid> documentIds, int dossierId, string refusalGround, string comment, bool detachChildren)
    {
        await MarkRemovedCore(documentIds, dossierId, refusalGround, comment, detachChildren);
    }

    private async Task MarkRemovedCore(List<Guid> documentIds, int dossierId, string refusalGround, string comment, bool detachChildren)
    {
        // When a document is removed, we must also remove any child documents
        // It might be that a document is included both as standalone and as a child
        // In that case, we must remove all the child documents explicit
        // and remove the child road from the parent document to remove

        var documentsToRemove = new List<Guid>(documentIds);

        // Collects descendant ids from every requested document across loop iterations.
        var allChildIds = new List<Guid>();

        foreach (var documentId in documentIds)
        {
            // When true, direct children that were not requested themselves are detached before
            // the recursive walk for this document runs.
            if (detachChildren)
            {
                var documentIdsList = await repository.GetAllDocumentsFromParentId(documentId);

                // Detach children from parent document
                List<Guid> childrenToDetach = [ .. documentIdsList.Where(x => !documentIds.Contains(x.Id)).Select(x => x.Id) ];

                // Skips the detach call and its log line when every child is itself in the request
                // or there are no children.
                if (childrenToDetach.Count > 0)
                {
                    await detachService.DetachDocumentsFromRemove(childrenToDetach, dossierId);

                    logger.LogInformation(
                        "[DossierId={DossierId}] Successfully detached children for document {DocumentIds}",
                        dossierId, childrenToDetach);
                }
            }

            // The walk returns descendants depth first, for example parent P with children A and
            // B, where A has child C, gives [A, C, B].
            var childIds = await GetAllChildDocumentIdsRecursively(documentId);
            allChildIds.AddRange(childIds);

            // Remove the parent _and_ all its children
            documentsToRemove.AddRange(allChildIds);
        }

        // A document listed both directly and as a descendant, or appended again on a later
        // iteration, is kept once here.
        var distinctToRemove = documentsToRemove.Distinct().ToList();

        // One repository call stores the removal for all ids with the same refusal ground and
        // comment.
        await repository.MarkDocumentsAsRemovedAsync(distinctToRemove, dossierId, refusalGround, comment);

        var ids = string.Join(",", distinctToRemove.Select(g => g.ToString()).ToArray());

        // Reads the stored rows back after the update so the activities use the removal comment
        // and refusal ground as persisted.
        var removedDocuments = await repository.GetRemovedDocumentsByIdsIncludingRemovedChildrenAsNoTracking(distinctToRemove, dossierId);

        await PublishActivities(removedDocuments, comment);

        logger.LogInformation(
            "[DossierId={DossierId}] Successfully marked documents as removed. DocumentCount: {DocumentCount}, DocumentIds: {DocumentIds}",
            dossierId, distinctToRemove.Count, ids);
    }

    private async Task PublishActivities(ICollection<Document> removedDocuments, string comment)
    {
        // Nothing is published when the read-back returns null or no documents.
        if (removedDocuments == null || removedDocuments.Count == 0)
        {
            return;
        }

        var activities = removedDocuments.Select(doc =>
        {
            var activity = new DocumentActivity
            {
                DossierId = doc.DossierId,
                DocumentId = doc.Id,
                TimeStamp = DateTime.UtcNow,
                Type = DocumentActivityType.MarkRemoved
            };

            // The comment falls back from the document's stored removal comment to the passed
            // comment to an empty string; the refusal ground falls back only to empty.
            var payload = new MarkRemovedPayload(
                doc.CommentFromRemoving ?? comment ?? string.Empty,
                doc.RefusalGroundsFromRemoving ?? string.Empty
            );

            return (activity, payload);
        }).ToList();

        await activityService.PublishActivities(activities);
    }

    /// <summary>
    /// Makes one repository call per visited node and adds each child before its own descendants.
    /// </summary>
    private async Task<List<Guid>> GetAllChildDocumentIdsRecursively(Guid parentId)
    {
        var allChildIds = new List<Guid>();

        var children = await repository.GetAllDocumentsFromParentId(parentId);

        foreach (var child in children)
        {
            allChildIds.Add(child.Id);

            var grandchildIds = await GetAllChildDocumentIdsRecursively(child.Id);
            allChildIds.AddRange(grandchildIds);
        }
        return allChildIds;
    }
}
