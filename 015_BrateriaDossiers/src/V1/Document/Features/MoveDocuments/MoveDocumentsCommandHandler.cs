/*
 * Reorders and reparents documents within one dossier under a per-dossier move lock, saves the
 * result and records a move activity for each document whose order index changed. Handle loads
 * every document of the dossier sorted by OrderIndex, takes the requested documents out of that
 * list and re-inserts them at their requested positions. UpdateDocumentsHierarchyAsync then walks
 * the new list once. It numbers top-level documents 1, 2, 3 and passes order index, hierarchy
 * string, parent and root down through ChildDocuments recursively. All changes are made on the
 * loaded entities and written with one UpdateDocuments call before activities are published.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using System.Globalization;

namespace Brateria.Dossiers.V1.Document.Features.MoveDocuments;

using Document = Brateria.Dossiers.Domain.Entities.Document;

/// <summary>
/// Handles moving documents by updating their order, parent-child relationships, and hierarchy structure.
/// </summary>
internal sealed class MoveDocumentsCommandHandler : IRequestHandler<MoveDocumentsCommand, bool>
{
    private readonly IDocumentRepository _documentRepository;
    private readonly IDossierRepository _dossierRepository;
    private readonly IActivityService _activityService;
    private readonly ILogger<MoveDocumentsCommandHandler> _logger;

    public MoveDocumentsCommandHandler(
        IDocumentRepository documentRepository,
        IDossierRepository dossierRepository,
        IActivityService activityService,
        ILogger<MoveDocumentsCommandHandler> logger)
    {
        _documentRepository = documentRepository;
        _dossierRepository = dossierRepository;
        _activityService = activityService;
        _logger = logger;
    }

    public async Task<bool> Handle(MoveDocumentsCommand command, CancellationToken cancellationToken)
    {
        // The lock is taken before the try block, so a failed acquisition throws without reaching
        // the finally and never releases a lock this call does not hold.
        if(!await _dossierRepository.TryAcquireMoveLockAsync(command.DossierId))
        {
            _logger.LogWarning("DossierId: {DossierId} Move operation is already in progress.", command.DossierId);
            throw new InvalidOperationException("Another move operation is currently in progress for this dossier. Please try again later.");
        }

        try
        {
            var allDossierDocuments = await _documentRepository.GetDocumentsByDossierIdAllTypesAsync(command.DossierId);
            var orderedDocuments = allDossierDocuments.OrderBy(d => d.OrderIndex).ToList();

            // Details whose DocumentId matches no document in the dossier are dropped here and
            // ignored by every later step. Duplicate DocumentIds in the command make the
            // ToDictionary below throw an ArgumentException before anything is changed.
            var documentsToMove = GetDocumentsToMove(orderedDocuments, command.Documents);
            // Capture the old OrderIndex for each moved document before any in-memory updates
            var oldOrderIndexMap = documentsToMove.ToDictionary(x => x.Document.Id, x => x.Document.OrderIndex.ToString(CultureInfo.InvariantCulture));

            var movedDocumentIds = documentsToMove
                .Select(d => d.Document.Id)
                .ToHashSet();

            foreach (var doc in documentsToMove)
            {
                // A document whose old parent is also being moved keeps that parent and its
                // requested NewParentDocumentId. Any other document is detached, and its requested
                // new parent is replaced with null, so the hierarchy pass treats it as a root.
                if (!doc.Document.ParentDocumentId.HasValue || !movedDocumentIds.Contains(doc.Document.ParentDocumentId.Value))
                {
                    if(doc.Document.ParentDocumentId.HasValue)
                    {
                        // Removing it from the old parent's in-memory ChildDocuments stops later
                        // renumbering of that parent from still counting it. Nothing happens if
                        // the parent is not loaded or its children are not an ICollection.
                        if (allDossierDocuments.FirstOrDefault(d => d.Id == doc.Document.ParentDocumentId!.Value)?.ChildDocuments is ICollection<Document> originalChildDocs)
                        {
                            originalChildDocs.Remove(doc.Document);
                        }
                    }

                    doc.Detail.NewParentDocumentId = null; // Set to null if the original parent is not in the movement set
                    doc.Document.ParentDocumentId = null; // Also set the in-memory document to have no parent
                }

                // Every moved document leaves the list, including those that stay under a moved
                // parent, so the next loop can re-insert each one once at its requested position.
                orderedDocuments.Remove(doc.Document);
            }

            // Insertions run in command order, and each one shifts later positions. With [A, B, C]
            // and C moved to 0, removal gives [A, B] and insertion gives [C, A, B].
            foreach(var docDetail in command.Documents)
            {
                UpdateDocumentsOrder(orderedDocuments, documentsToMove, docDetail);
            }

            await UpdateDocumentsHierarchyAsync(orderedDocuments, command);

            // after hierarchy/order updates collect changed documents and publish activities
            var changedDocuments = new List<(Document Document, string OldOrder, string NewOrder)>();
            // Only order indexes are compared, so a document that changed parent or hierarchy
            // string but kept its OrderIndex gets no activity.
            foreach (var doc in documentsToMove)
            {
                var document = doc.Document;
                if (oldOrderIndexMap.TryGetValue(document.Id, out var oldOrder))
                {
                    var newOrder = document.OrderIndex.ToString(CultureInfo.InvariantCulture);
                    if (!string.Equals(oldOrder, newOrder, StringComparison.Ordinal))
                    {
                        changedDocuments.Add((document, oldOrder, newOrder));
                    }
                }
            }

            await PublishMoveActivities(changedDocuments);


            var movedDocumentNumbers = documentsToMove.Select(d => d.Document.DocumentId).ToList();
            _logger.LogInformation("[DossierId={DossierId}] Succesfully moved documents. {DocumentIds}", command.DossierId, movedDocumentNumbers);

            return true;
        }
        finally
        {
            // Runs on success and on any exception after the lock was taken, so a failed move does
            // not leave the dossier locked.
            await _dossierRepository.ReleaseMoveLockAsync(command.DossierId);
        }
    }

    private static List<(Document Document, DocumentMoveDetail Detail)> GetDocumentsToMove(
        List<Document> orderedDocuments,
        List<DocumentMoveDetail> documentDetails)
    {
        var documentsToMove = new List<(Document, DocumentMoveDetail)>();

        foreach (var docDetail in documentDetails)
        {
            var document = orderedDocuments.FirstOrDefault(d => d.Id == docDetail.DocumentId);
            if (document != null)
            {
                documentsToMove.Add((document, docDetail));
            }
        }

        return documentsToMove;
    }

    private static void UpdateDocumentsOrder(List<Document> orderedDocuments, List<(Document Document, DocumentMoveDetail Detail)> documentsToMove, DocumentMoveDetail docDetail)
    {
        // An unmatched lookup yields the default tuple, whose Document is null, so a detail
        // without a loaded document inserts nothing.
        var docToInsert = documentsToMove.FirstOrDefault(d => d.Detail.DocumentId == docDetail.DocumentId).Document;
        if (docToInsert != null)
        {
            var newIndex = docDetail.NewOrderIndex; 

            // Positions past the end are clamped to an append: NewOrderIndex 9 on a 4-item list
            // inserts at 4. A negative index is not clamped, and List.Insert throws
            // ArgumentOutOfRangeException.
            if (newIndex > orderedDocuments.Count)
            {
                newIndex = orderedDocuments.Count; 
            }

            orderedDocuments.Insert(newIndex, docToInsert);
        }
    }

    private async Task UpdateDocumentsHierarchyAsync(List<Document> orderedDocuments, MoveDocumentsCommand command)
    {
        // Top-level documents are numbered from 1 in list order. Children never use up a number,
        // because they take their parent's OrderIndex.
        int globalOrderIndex = 1;

        foreach (var document in orderedDocuments)
        {
            var docDetail = command.Documents.FirstOrDefault(d => d.DocumentId == document.Id);
            if (docDetail != null)
            {
                // The new parent must be in the loaded list. Otherwise the document becomes a root
                // with the next global number.
                if (docDetail.NewParentDocumentId.HasValue && orderedDocuments.Any(x => x.Id == docDetail.NewParentDocumentId))
                {
                    await UpdateDocumentWithNewParentAsync(document, docDetail, orderedDocuments);
                }
                else
                {
                    globalOrderIndex = await UpdateDocumentAsRootAsync(document, globalOrderIndex);
                }
            }

            // Explicit hierarchy strings override what was computed above. The last dot-separated
            // segment becomes the OrderIndex, so "12.3" gives 3 and "5" gives 5. A non-numeric
            // segment makes int.Parse throw FormatException.
            if (command.UpdatedHierarchyStrings.TryGetValue(document.Id, out var newHierarchyString))
            {
                document.HierarchyString = newHierarchyString;
                var lastNumberString = newHierarchyString.Split('.').Last();
                document.OrderIndex = int.Parse(lastNumberString, CultureInfo.InvariantCulture);
            }

            // Because && binds tighter than ||, this fires only for documents without a move
            // detail whose parent is null or absent from the list. It runs after the override
            // above, so such a root's override is replaced. Documents with a parent in the list
            // and no move detail get no step here; the cascade from their root renumbers them.
            if (docDetail is null && !document.ParentDocumentId.HasValue || (docDetail is null && !orderedDocuments.Any(x => x.Id == document.ParentDocumentId)))
            {
                globalOrderIndex = await UpdateDocumentAsRootAsync(document, globalOrderIndex);
            }
        }

        // Saves every tracked change in one call after the whole walk; the per-document
        // UpdateDocumentAsync calls happen earlier, during the cascades.
        await _documentRepository.UpdateDocuments();
    }

    private async Task UpdateDocumentWithNewParentAsync(Document document, DocumentMoveDetail docDetail, List<Document> orderedDocuments)
    {
        var newParent = orderedDocuments.FirstOrDefault(d => d.Id == docDetail.NewParentDocumentId!.Value);
        if (newParent != null)
        {
            document.ParentDocumentId = newParent.Id;
            document.RootDocumentId = newParent.RootDocumentId;

            // The document is placed after the parent's current children, so a parent "7" with two
            // children gives this document "7.3". It takes the parent's OrderIndex as it stands at
            // this point, which is already renumbered if the parent came earlier in the list.
            var newChildIndex = (newParent.ChildDocuments?.Count ?? 0) + 1;
            document.OrderIndex = newParent.OrderIndex;
            document.HierarchyString = $"{newParent.HierarchyString}.{newChildIndex}";
            await _documentRepository.UpdateDocumentAsync(document);
            // Siblings are renumbered 1..n in the order of the parent's ChildDocuments, since they
            // share one OrderIndex and OrderBy is stable. The moved document is included only if
            // it is already in that collection.
            await UpdateSiblingsHierarchyAsync(newParent);
            await UpdateChildHierarchyAndOrderAsync(document, document.OrderIndex, document.HierarchyString);
        }
    }

    private async Task UpdateSiblingsHierarchyAsync(Document parentDocument)
    {
        if (parentDocument.ChildDocuments == null) return;

        int childIndex = 1;
        foreach (var childDocument in parentDocument.ChildDocuments.OrderBy(d => d.OrderIndex))
        {
            // Direct children are numbered 1, 2, 3 in their hierarchy strings, and they and their
            // own descendants are given the parent's OrderIndex.
            childDocument.OrderIndex = parentDocument.OrderIndex;
            childDocument.HierarchyString = $"{parentDocument.HierarchyString}.{childIndex}";

            await _documentRepository.UpdateDocumentAsync(childDocument);
            await UpdateChildHierarchyAndOrderAsync(childDocument, parentDocument.OrderIndex, childDocument.HierarchyString);

            childIndex++;
        }
    }

    private async Task<int> UpdateDocumentAsRootAsync(Document document, int globalOrderIndex)
    {
        // Example: with globalOrderIndex 3, the document gets OrderIndex 3, its DocumentId as
        // hierarchy string and itself as root. The method returns 4 for the next root.
        document.OrderIndex = globalOrderIndex;
        document.HierarchyString = $"{document.DocumentId}";
        document.ParentDocumentId = null;
        document.RootDocumentId = document.Id;
        globalOrderIndex++;
        await UpdateChildHierarchyAndOrderAsync(document, document.OrderIndex, document.HierarchyString);

        return globalOrderIndex;
    }

    private async Task UpdateChildHierarchyAndOrderAsync(Document parentDocument, int parentOrderIndex, string parentHierarchy)
    {
        // Depth-first over all descendants. Each one receives the top-level OrderIndex passed down
        // and a hierarchy string extended by its 1-based position, so root "42" yields "42.1",
        // "42.2" and grandchild "42.1.1". Parent and root ids are reset to match.
        if (parentDocument.ChildDocuments == null) return;

        int childIndex = 1;
        foreach (var childDocument in parentDocument.ChildDocuments.OrderBy(d => d.OrderIndex))
        {
            childDocument.OrderIndex = parentOrderIndex;
            childDocument.HierarchyString = $"{parentHierarchy}.{childIndex}";
            childDocument.ParentDocumentId = parentDocument.Id;
            childDocument.RootDocumentId = parentDocument.RootDocumentId;

            await _documentRepository.UpdateDocumentAsync(childDocument);
            await UpdateChildHierarchyAndOrderAsync(childDocument, childDocument.OrderIndex, childDocument.HierarchyString);

            childIndex++;
        }
    }

    private async Task PublishMoveActivities(IEnumerable<(Document Document, string OldOrder, string NewOrder)> changes)
    {
        var changedList = changes.ToList();
        // With no changes, the activity service is not called at all.
        if (changedList.Count == 0)
        {
            return;
        }

        // Each activity gets its own UtcNow when ToList enumerates. The payload carries the old
        // and new order index as invariant-culture strings.
        var activities = changedList.Select(c =>
        {
            var docActivity = new DocumentActivity
            {
                DossierId = c.Document.DossierId,
                DocumentId = c.Document.Id,
                TimeStamp = DateTime.UtcNow,
                Type = DocumentActivityType.Move
            };

            var payload = new MovePayload(c.OldOrder, c.NewOrder);
            return (docActivity, payload);
        }).ToList();

        await _activityService.PublishActivities(activities);
    }
}
