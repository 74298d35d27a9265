/*
 * Stores and retrieves pending notification records through the repository, filtering creation by
 * type. Expired-deadline and expired-state records are stored only when none of the same type
 * exists for their dossier. Added-to-dossier records are always stored, and any other type is
 * ignored without error. The remaining methods forward to the repository.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.V1.Dossier.Services;

/// <inheritdoc cref="IPendingNotificationService"/>
[ScopedLifetime]
public class PendingNotificationService : Dossiers.Abstractions.IPendingNotificationService, Brateria.Core.Abstractions.IPendingNotificationService<PendingNotification>
{
    private readonly IPendingNotificationRepository _pendingNotificationRepository;

    /// <summary>
    /// DI Constructor
    /// </summary>
    public PendingNotificationService(IPendingNotificationRepository pendingNotificationRepository)
    {
        _pendingNotificationRepository = pendingNotificationRepository;
    }

    /// <inheritdoc cref="IPendingNotificationService.CreatePendingNotification"/>
    public async Task CreatePendingNotification(PendingNotification pendingNotification)
    {
        // The three checks are separate ifs, but Type holds one value, so at most one branch runs.
        if (pendingNotification.Type == NotificationType.DeadlineExpired)
        {
            await AddDeadlineExpiredNotificationIfNotExists(pendingNotification);
        }

        if (pendingNotification.Type == NotificationType.StateExpired)
        {
            // Both expired types share this helper. The lookup uses the record's own Type, so each
            // type is deduplicated separately.
            await AddDeadlineExpiredNotificationIfNotExists(pendingNotification);
        }

        if (pendingNotification.Type == NotificationType.AddedToDossier)
        {
            await _pendingNotificationRepository.CreatePendingNotification(pendingNotification);
        }
    }
    
    private async Task AddDeadlineExpiredNotificationIfNotExists(PendingNotification pendingNotification)
    {
        // A record without a dossier cannot be checked for duplicates, so it throws instead of
        // being stored.
        if (!pendingNotification.DossierId.HasValue)
        {
            throw new Brateria.Common.Crosscutting.Exceptions.RequiredPropertyIsNullException(nameof(pendingNotification.DossierId));
        }

        var exists = await _pendingNotificationRepository.GetPendingNotificationForDossierAndType(pendingNotification.DossierId.Value, pendingNotification.Type);

        // When a match exists, the new record is dropped without error and the stored one is left
        // unchanged.
        if (exists == null)
        {
            await _pendingNotificationRepository.CreatePendingNotification(pendingNotification);
        }
    }
    
    /// <inheritdoc cref="IPendingNotificationService.DeletePendingNotification"/>
    public async Task DeletePendingNotification(Guid id)
    {
        await _pendingNotificationRepository.DeletePendingNotification(id);
    }

    /// <inheritdoc cref="IPendingNotificationService.GetPendingNotification"/>
    public async Task<List<PendingNotification>> GetPendingNotification(int? amount)
    {
        return await _pendingNotificationRepository.GetPendingNotifications(amount);
    }

    /// <inheritdoc cref="IPendingNotificationService.UpdateLastChecked"/>
    public async Task UpdateLastChecked(Guid pendingNotificationId)
    {
        // DateTime.Today is the local date, stored as a DateOnly with no time part.
        await _pendingNotificationRepository.UpdateLastChecked(pendingNotificationId, DateOnly.FromDateTime(DateTime.Today));
    }
}
