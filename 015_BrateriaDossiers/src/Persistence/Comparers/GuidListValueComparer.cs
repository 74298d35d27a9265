using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Brateria.Dossiers.Persistence.Comparers;

/// <summary>
/// Compares id lists by their contents in order, so adding to or removing from the list is seen by
/// change tracking; the snapshot is a copy of the list.
/// </summary>
internal sealed class GuidListValueComparer() : ValueComparer<List<Guid>?>(
    (left, right) => left == null ? right == null : right != null && left.SequenceEqual(right),
    ids => ids == null ? 0 : ids.Aggregate(0, (hash, id) => HashCode.Combine(hash, id.GetHashCode())),
    ids => ids == null ? null : ids.ToList());
