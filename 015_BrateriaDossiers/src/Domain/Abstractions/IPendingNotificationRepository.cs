/*
 * Declares storage for pending notifications. It covers creating them, reading them with an
 * optional nullable amount, updating the last-checked date, looking one up by dossier and
 * NotificationType, and deleting by id or dossier.
 */
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.Domain.Abstractions
{
    public interface IPendingNotificationRepository
    {
        Task CreatePendingNotification(PendingNotification pendingNotification);
        Task<List<PendingNotification>> GetPendingNotifications(int? amount);
        Task DeletePendingNotification(Guid id);
        Task UpdateLastChecked(Guid id, DateOnly lastChecked);
        Task<PendingNotification> GetPendingNotificationForDossierAndType(int dossierId, NotificationType type);
        Task DeletePendingNotificationsByDossierId(int dossierId);
    }
}
