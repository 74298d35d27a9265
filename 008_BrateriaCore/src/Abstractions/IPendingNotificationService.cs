/*
 * Declares async operations to fetch pending notifications, with an optional nullable amount,
 * delete one by Guid, and create one; T must implement IPendingNotification.
 */
namespace Brateria.Core.Abstractions
{
    public interface IPendingNotificationService<T>
        where T : IPendingNotification
    {
        public Task<List<T>> GetPendingNotification(int? amount);

        public Task DeletePendingNotification(Guid id);

        public Task CreatePendingNotification(T pendingNotification);
    }
}
