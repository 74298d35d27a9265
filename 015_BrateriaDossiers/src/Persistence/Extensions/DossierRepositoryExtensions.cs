using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Persistence.Extensions;

/// <summary>
/// Query filters shared by the dossier repository's list and count queries.
/// </summary>
internal static class DossierRepositoryExtensions
{
    /// <summary>
    /// A deadline within this many work days from today counts as near expiry: two working weeks,
    /// the fourteen calendar days the other dossier queries use.
    /// </summary>
    internal const int NearExpiryWorkDays = 10;

    /// <summary>
    /// Keeps the dossiers whose user status is one of the given ids; no ids (null or empty) keeps
    /// all.
    /// </summary>
    internal static IQueryable<Dossier> WhereDossierStatusMatches(this IQueryable<Dossier> query, List<Guid>? statusIds)
    {
        return statusIds is { Count: > 0 }
            ? query.Where(d => statusIds.Contains(d.UserStatusKey))
            : query;
    }

    /// <summary>
    /// Keeps the dossiers whose deadline falls in one of the selected buckets: before today is
    /// Expired, today through nearExpiryThreshold inclusive is NearExpiry, later is WithinTerm. No
    /// selection (null or empty) keeps all.
    /// </summary>
    internal static IQueryable<Dossier> WhereDeadlineMatches(this IQueryable<Dossier> query, List<DeadlineStatus>? selectedDeadlines, DateOnly today, DateOnly nearExpiryThreshold)
    {
        if (selectedDeadlines is not { Count: > 0 })
        {
            return query;
        }

        return query.Where(d =>
            (d.Deadline < today && selectedDeadlines.Contains(DeadlineStatus.Expired)) ||
            (d.Deadline >= today && d.Deadline <= nearExpiryThreshold && selectedDeadlines.Contains(DeadlineStatus.NearExpiry)) ||
            (d.Deadline > nearExpiryThreshold && selectedDeadlines.Contains(DeadlineStatus.WithinTerm)));
    }
}
