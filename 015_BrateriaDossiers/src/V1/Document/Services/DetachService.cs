/*
 * Detaches documents from their parents, makes each one a root of its own and renumbers its
 * subtree. DetachDocumentsFromRemove fetches the documents with their children, sorts them, and
 * gives the nth one its parent's order index plus n. RebaseSubtree and UpdateChildren then rewrite
 * RootDocumentId, OrderIndex and HierarchyString in memory on the root's document list. That list
 * is fetched once per root and dossier and kept for the life of the service instance.
 */
using System.Globalization;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Document.Services;

[ScopedLifetime]
public class DetachService : IDetachService
{
    private readonly IDocumentRepository _documentRepository;

    /// <summary>
    /// Keyed by root id and dossier id, and later rebases edit the same in-memory lists, so a
    /// document detached later under the same root finds the changes already made.
    /// </summary>
    private readonly Dictionary<(Guid RootId, int DossierId), List<Domain.Entities.Document>> _rootDocumentsCache;

    public DetachService(IDocumentRepository documentRepository)
    {
        _documentRepository = documentRepository;
        _rootDocumentsCache = new Dictionary<(Guid, int), List<Domain.Entities.Document>>();
    }

    public async Task DetachDocumentsFromRemove(List<Guid> documentIds, int dossierId)
    {
        var fetchedDocuments = await _documentRepository.GetDocumentsByIdsIncludingChildren(documentIds, dossierId);

        // Ordering by the last hierarchy segment as a number sets the order in which the detached
        // documents get consecutive shifts.
        var documents = fetchedDocuments.OrderBy(x => LastHierarchySegment(x.HierarchyString)).ThenBy(x => x.HierarchyString).ToList();

        var shift = 0;

        if (documents[0] == null)
        {
            throw new RequiredPropertyIsNullException("documents[0]");
        }

        // The first sorted document's order index is kept, and after the loop it is passed to the
        // repository together with the number of detached documents, but only when it is above
        // zero.
        var finalIndex = documents[0].OrderIndex;

        foreach (var document in documents)
        {
            shift++;
            await DetachDocument(document, shift);
        }

        if (finalIndex > 0)
        {
            await _documentRepository.UpdateDocumentOrderIndices(dossierId, finalIndex, shift);
        }
    }

    private async Task DetachDocument(Domain.Entities.Document document, int shift)
    {
        if (!document.RootDocumentId.HasValue)
        {
            throw new InvalidOperationException("Document is not attached to a root document.");
        }

        var documentsByRootId = await GetDocumentsByRootIdCached(document.RootDocumentId.Value, document.DossierId);

        if (document.ParentDocument == null)
        {
            throw new RequiredPropertyIsNullException(nameof(document.ParentDocument));
        }

        var parentOrderIndex = document.ParentDocument.OrderIndex;

        // Example: a parent at OrderIndex 4 with shift 3 gives the detached document OrderIndex 7
        // and HierarchyString "7".
        var newOrderIndex = parentOrderIndex + shift;
        document.ParentDocumentId = null;
        document.ParentDocument = null;

        RebaseSubtree(document, documentsByRootId, newOrderIndex);
    }

    private async Task<List<Domain.Entities.Document>> GetDocumentsByRootIdCached(Guid rootId, int dossierId)
    {
        var cacheKey = (rootId, dossierId);

        if (_rootDocumentsCache.TryGetValue(cacheKey, out var cached))
        {
            return cached;
        }

        var documents = await _documentRepository.GetDocumentsByRootId(rootId, dossierId);

        _rootDocumentsCache[cacheKey] = documents;
        return documents;
    }

    private static void RebaseSubtree(
        Domain.Entities.Document newRoot,
        List<Domain.Entities.Document> potentialChildren,
        int newOrderIndex)
    {
        // The document becomes its own root, and its hierarchy restarts at the plain order index.
        newRoot.RootDocumentId = newRoot.Id;
        newRoot.OrderIndex = newOrderIndex;
        newRoot.HierarchyString = newOrderIndex.ToString(CultureInfo.InvariantCulture);
        UpdateChildren(newRoot, potentialChildren);
    }

    private static void UpdateChildren(Domain.Entities.Document parent, List<Domain.Entities.Document> potentialChildren)
    {
        var childDocuments = potentialChildren
            .Where(d => d.ParentDocumentId == parent.Id && d.DossierId == parent.DossierId)
            .OrderBy(d => LastHierarchySegment(d.HierarchyString))
            .ThenBy(d => d.HierarchyString)
            .ToList();

        // Children are numbered from 1 in sorted order under the parent's hierarchy, e.g. "7.1",
        // "7.2", and "7.1.1" one level down. Every descendant takes the new root's RootDocumentId
        // and OrderIndex.
        var childHierarchySuffix = 1;
        foreach (var childDocument in childDocuments)
        {
            childDocument.RootDocumentId = parent.RootDocumentId;
            childDocument.HierarchyString = $"{parent.HierarchyString}.{childHierarchySuffix}";
            childDocument.OrderIndex = parent.OrderIndex;
            childHierarchySuffix++;

            UpdateChildren(childDocument, potentialChildren);
        }
    }

    private static int LastHierarchySegment(string hierarchyString)
    {
        // A null or non-numeric last segment gives 0. "1.10" gives 10, so it sorts after "1.2",
        // where plain string order would put it first.
        var lastSegment = hierarchyString?.Split('.').Last();
        return int.TryParse(lastSegment, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;
    }
}
