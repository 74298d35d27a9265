using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Brateria.Dossiers.Persistence.Comparers;

/// <summary>
/// Compares refusal ground arrays by their contents in order, so an edit inside the array is seen
/// by change tracking; the snapshot is a copy of the array.
/// </summary>
internal sealed class RefusalGroundsValueComparer() : ValueComparer<string[]?>(
    (left, right) => left == null ? right == null : right != null && left.SequenceEqual(right),
    grounds => grounds == null ? 0 : grounds.Aggregate(0, (hash, ground) => HashCode.Combine(hash, ground == null ? 0 : ground.GetHashCode())),
    grounds => grounds == null ? null : grounds.ToArray());
