using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Brateria.Dossiers.Persistence.Comparers;

/// <summary>
/// Compares tag arrays by their contents in order, so an edit inside the array is seen by change
/// tracking; the snapshot is a copy of the array.
/// </summary>
internal sealed class TagsValueComparer() : ValueComparer<string[]?>(
    (left, right) => left == null ? right == null : right != null && left.SequenceEqual(right),
    tags => tags == null ? 0 : tags.Aggregate(0, (hash, tag) => HashCode.Combine(hash, tag == null ? 0 : tag.GetHashCode())),
    tags => tags == null ? null : tags.ToArray());
