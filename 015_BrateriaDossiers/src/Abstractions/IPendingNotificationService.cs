/*
 * Extends the shared generic pending-notification contract for PendingNotification. It adds one
 * method that updates the last-checked marker of a single notification by id.
 */
using Brateria.Core.Abstractions;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Abstractions;

public interface IPendingNotificationService : IPendingNotificationService<PendingNotification>
{
    Task UpdateLastChecked(Guid pendingNotificationId);
}
