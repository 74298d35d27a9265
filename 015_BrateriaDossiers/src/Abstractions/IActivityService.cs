/*
 * Declares how a dossier's document activities are read and published. Reads take optional time
 * bounds, an optional document filter and a sort order. Publishing handles one activity or a
 * batch, each optionally paired with an IPayload payload, and returns no result.
 */
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Abstractions;

public interface IActivityService
{
    /// <summary>
    /// The parameters and defaults match IActivityRepository.GetAsync one for one.
    /// </summary>
    Task<List<DocumentActivity>> GetActivitiesAsync(
        int dossierId,
        DateTime? fromTimestamp = null,
        DateTime? untilTimestamp = null,
        Guid? documentId = null,
        bool sortAscending = false);

    Task PublishActivity(DocumentActivity activity);

    Task PublishActivity<TPayload>(DocumentActivity activity, TPayload payload)
        where TPayload : IPayload;

    Task PublishActivities(IEnumerable<DocumentActivity> activities);

    Task PublishActivities<TPayload>(IEnumerable<(DocumentActivity, TPayload)> items)
        where TPayload : IPayload;
}
