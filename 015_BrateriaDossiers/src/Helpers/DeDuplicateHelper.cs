/*
 * Marks duplicate documents inside one document tree, using two caller-built lookups: children
 * grouped by parent id, and documents grouped by content hash. TraverseAndDeduplicate visits a
 * document and then its descendants, depth first. For each document it sets the duplicate count,
 * keeps a survivor, or flags the document removed. Removal then cascades through the subtree,
 * except beneath archive roots. IsSurvivor ignores documents already flagged, so flags set earlier
 * in a traversal change which document counts as canonical for later ones. RootDocument and
 * IsRootCanonical must be set before the first traversal call.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Constants;

namespace Brateria.Dossiers.Helpers;

public sealed class DeDuplicateHelper
{
    /// <summary>
    /// Tree root for the current pass. It is dereferenced for archive documents that have children,
    /// and in every survivor check when IsRootCanonical is true.
    /// </summary>
    public Document RootDocument { get; set; }
    /// <summary>
    /// When false, IsSurvivor returns false for every document, so any document that has duplicates
    /// is flagged removed.
    /// </summary>
    public bool IsRootCanonical { get; set; }

    private Dictionary<Guid, List<Document>> ChildrenByParentId { get; init; }
    private Dictionary<string, List<Document>> DocumentsByHash { get; init; }

    /// <summary>
    /// Both dictionaries are stored as given and read on every call; the helper never adds keys to
    /// them.
    /// </summary>
    public DeDuplicateHelper(
        Dictionary<Guid, List<Document>> childrenByParentId,
        Dictionary<string, List<Document>> documentsByHash
    )
    {
        ChildrenByParentId = childrenByParentId;
        DocumentsByHash = documentsByHash;
    }

    /// <summary>
    /// Order matters: the document itself is resolved first, because the choice below between
    /// cascading removal and plain recursion reads the flag this step just set.
    /// </summary>
    public void TraverseAndDeduplicate(Document document)
    {
        DeDuplicateSelf(document);

        if (!HasChildren(document, out var children)) return;

        if (FileExtensionConstants.ArchiveFileTypes.Contains(document.OriginalFileExtension))
        {
            // Children of the tree root, or of a top-level archive, are always traversed
            // individually, even if the archive itself was just flagged as a duplicate.
            if (RootDocument.Id == document.Id || document.RootDocumentId == null)
            {
                foreach (var child in children)
                {
                    TraverseAndDeduplicate(child);
                }

                return;
            }
        }

        // A null flag counts as not removed. Once a parent is removed, its descendants are removed
        // without their own survivor checks.
        if (document.IsRemovedWithDeduplication ?? false)
        {
            foreach (var child in children)
                CascadeRemoval(child);
            return;
        }

        foreach (var child in children)
            TraverseAndDeduplicate(child);
    }

    /// <summary>
    /// Worked example: three documents share a hash, so each gets DuplicateCount 2. The survivor is
    /// flagged IsDeduplicated, and the other two are removed with OrderIndex -1. A hash with no
    /// group, or an empty group, leaves the document untouched.
    /// </summary>
    private void DeDuplicateSelf(Document document)
    {
        if (string.IsNullOrWhiteSpace(document.DocumentHash))
            return;

        if (!DocumentsByHash.TryGetValue(document.DocumentHash, out var survivors) || survivors.Count == 0)
            return;

        document.DuplicateCount = Math.Max(0, survivors.Count - 1);

        var isSurvivor = IsSurvivor(document);

        // Only a survivor that actually has duplicates is flagged deduplicated. A unique document
        // keeps whatever IsDeduplicated value it already had.
        if (isSurvivor && document.DuplicateCount != 0)
        {
            document.IsDeduplicated = true;
            return;
        }

        if (isSurvivor || document.DuplicateCount == 0)
        {
            return;
        }

        document.IsDeduplicated = false;
        document.IsRemoved = true;
        document.OrderIndex = -1;
        document.IsRemovedWithDeduplication = true;
    }

    /// <summary>
    /// Returns true only in rooted mode. The canonical candidate is the earliest upload that has
    /// not been removed by deduplication, with ties broken by Id. If that candidate belongs to this
    /// root, only the candidate itself survives. If it belongs to another root whose hash matches
    /// this root's hash, the check returns true for any document asked about.
    /// </summary>
    private bool IsSurvivor(Document document)
    {
        if (string.IsNullOrWhiteSpace(document.DocumentHash))
            return false;

        if (!DocumentsByHash.TryGetValue(document.DocumentHash, out var documents) || documents.Count == 0)
            return false;

        // Sorting by Id as a tiebreaker keeps the choice the same when upload times are equal.
        var candidates = documents
            .Where(d => !(d.IsRemovedWithDeduplication ?? false))
            .OrderBy(s => s.UploadedAt)
            .ThenBy(s => s.Id)
            .ToList();

        var canonical = candidates.First();

        if (IsRootCanonical)
        {
            List<Document>? nodes = null;
            // nodes stays null when the root has no hash, so the last branch cannot match.
            if (RootDocument.DocumentHash is not null)
                DocumentsByHash.TryGetValue(RootDocument.DocumentHash, out nodes);
            if (canonical.RootDocumentId == RootDocument.Id && canonical.Id == document.Id)
            {
                return true;
            }

            if (canonical.RootDocumentId == RootDocument.Id && canonical.Id != document.Id)
            {
                return false;
            }

            if (
                nodes is not null
                    && nodes.Any(d => d.Id == canonical.RootDocumentId)
                    && canonical.RootDocumentId != RootDocument.Id
            )
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Documents already flagged keep their existing fields, and only their duplicate count is
    /// refreshed. The walk continues through all descendants found in the children lookup.
    /// </summary>
    private void CascadeRemoval(Document document)
    {
        if (!(document.IsRemovedWithDeduplication ?? false))
        {
            document.IsRemoved = true;
            document.IsRemovedWithDeduplication = true;
            document.OrderIndex = -1;
            document.IsDeduplicated = false;
        }

        if (!string.IsNullOrWhiteSpace(document.DocumentHash)
            && DocumentsByHash.TryGetValue(document.DocumentHash, out var survivors))
        {
            document.DuplicateCount = Math.Max(0, survivors.Count - 1);
        }

        if (ChildrenByParentId.TryGetValue(document.Id, out var children))
        {
            foreach (var child in children)
                CascadeRemoval(child);
        }
    }

    private bool HasChildren(Document doc, [MaybeNullWhen(false)] out List<Document> children)
    {
        return ChildrenByParentId.TryGetValue(doc.Id, out children);
    }

    /// <summary>
    /// Unlike IsSurvivor, this check also ignores documents with IsRemoved set. It prefers the
    /// first candidate, in list order, that is already flagged deduplicated, and falls back to the
    /// earliest upload, then the lowest Id. A missing hash, or no remaining candidate, gives false.
    /// </summary>
    public bool IsCanonical(Document document)
    {
        if (string.IsNullOrWhiteSpace(document.DocumentHash))
            return false;

        if (!DocumentsByHash.TryGetValue(document.DocumentHash, out var documents) || documents.Count == 0)
            return false;

        var candidates = documents
            .Where(d => !(d.IsRemovedWithDeduplication ?? false) && !d.IsRemoved)
            .ToList();

        if (candidates.Count == 0)
            return false;

        var canonical = candidates.FirstOrDefault(s => s.IsDeduplicated ?? false)
            ?? candidates
                .OrderBy(s => s.UploadedAt)
                .ThenBy(s => s.Id)
                .First();

        if (canonical.Id == document.Id)
            return true;

        return false;
    }
}
