/*
 * Persistence contract for DocumentActivity. It saves one activity or many, and queries a
 * dossier's activities with optional time bounds, a document filter and a sort order.
 * IActivityService.GetActivitiesAsync exposes the same parameters and defaults.
 */
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Domain.Abstractions;
public interface IActivityRepository
{
    Task SaveAsync(DocumentActivity activity);
    Task SaveManyAsync(IEnumerable<DocumentActivity> activities);

    Task<List<DocumentActivity>> GetAsync(
        int dossierId,
        DateTime? fromTimestamp = null,
        DateTime? untilTimestamp = null,
        Guid? documentId = null,
        bool sortAscending = false);
}
