/*
 * Turns a queued pending notification into per-user notifications once a dossier's deadline has
 * arrived or passed. Feed stores the notification and must be called before HandlePublish.
 * HandlePublish reads it, loads the dossier for the notification's tenant and marks the
 * notification as checked. If the deadline is still ahead it stops. Otherwise it gathers the
 * assigned users, the creator and all members of the dossier's groups, removes duplicates, and
 * sends one CreateNotificationCommand per user.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Abstractions;
using Brateria.Core.Providers;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Users.Contracts.V1.Notification.Command;
using Brateria.Users.Contracts.V1.Notification.Dto;
using Brateria.Users.Contracts.V1.Notification.Enums;
using Brateria.Users.Contracts.V1.User.Query;

namespace Brateria.Dossiers.V1.Dossier.MessageHandlers;

[ScopedLifetime]
internal sealed class DossierDeadlineExpiringMessageHandler(
    ISender sender,
    IDossierRepository repository,
    IPendingNotificationService pendingNotificationService) : IMessageHandler<PendingNotification>
{
    private readonly ISender _sender = sender;
    private readonly IDossierRepository _repository = repository;
    private readonly IPendingNotificationService _pendingNotificationService = pendingNotificationService;

    /// <summary>
    /// Holds the notification set by Feed; a later Feed call replaces it.
    /// </summary>
    private PendingNotification? _pendingNotification;
    
    public void Feed(PendingNotification notification)
    {
        _pendingNotification = notification ?? throw new ArgumentNullException(nameof(notification));
    }

    public async Task HandlePublish()
    {
        if (_pendingNotification == null)
        {
            throw new RequiredPropertyIsNullException(nameof(_pendingNotification));
        }

        if (!_pendingNotification.DossierId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(_pendingNotification.DossierId));
        }

        var tenantId = _pendingNotification.TenantId;

        var dossier = await _repository.GetDossierByIdAsync(tenantId, _pendingNotification.DossierId.Value);

        if (dossier == null)
        {
            // The pending notification is deleted before the call fails.
            await _pendingNotificationService.DeletePendingNotification(_pendingNotification.Id);
            throw new RequiredPropertyIsNullException(nameof(dossier));
        }

        // Today comes from local time, while notification timestamps use UTC. The last-checked
        // stamp is written before the deadline test, so it is updated even when nothing is sent.
        var today = DateOnly.FromDateTime(DateTime.Now);
        await _pendingNotificationService.UpdateLastChecked(_pendingNotification.Id);
        // Example: a deadline of tomorrow returns here, a deadline of today sends the 'verstrijkt
        // op' text, and yesterday sends the 'verstreken' text.
        if (dossier.Deadline > today) return;
        var users = dossier.AssignedUsers.Select(x => x.ExternalId).ToList();
        users.Add(dossier.CreatedByUser.ExternalId);

        var groupIds = dossier.Groups.Select(x => x.ExternalId).ToList();
        // One GetUsersForGroupQuery is sent per group. Distinct then keeps a user who is assigned,
        // creator and group member only once.
        var groupUsers = await GetGroupUsers(groupIds);
        users.AddRange(groupUsers);
        users = users.Distinct().ToList();
        if (dossier.Deadline == today)
        {
            await SendForUsers(users, dossier.Name, true, dossier.Deadline);
            return;
        }

        await SendForUsers(users, dossier.Name, false, dossier.Deadline);
    }

    private async Task SendForUsers(List<Guid> users, string dossierName, bool isToday, DateOnly date)
    {
        foreach (var userId in users ?? [])
        {
            // Each recipient gets its own command, sent in sequence, typed DossierExpired and
            // carrying the IsTenantCoordinator role. DossierId is read from the fed notification.
            var command = new CreateNotificationCommand
            {
                Notification = new CreateNotificationRequestDto
                {
                    Type = NotificationType.DossierExpired,
                    UserId = userId,
                    Message = CreateMessage(dossierName, _pendingNotification!.DossierId, isToday, date),
                    TimeStamp = DateTime.UtcNow,
                    Roles = ["IsTenantCoordinator"]
                }
            };

            await _sender.Send(command);
        }
    }

    private async Task<List<Guid>> GetGroupUsers(List<Guid> groups)
    {
        var result = new List<Guid>();
        foreach (var item in groups)
        {
            var query = new GetUsersForGroupQuery
            {
                ExternalGroupId = item
            };

            var groupUsers = await _sender.Send(query);
            result.AddRange(groupUsers);
        }

        return result;
    }

    /// <summary>
    /// Builds the Dutch message text. The #b, #d and #i markers wrap its parts, and tripled braces
    /// in the interpolated strings emit a literal brace around each inserted value. Without a
    /// dossier id the #d part is dropped, and isToday false gives the past-tense 'verstreken'
    /// wording.
    /// </summary>
    private static string CreateMessage(string dossierName, int? dossierId, bool isToday, DateOnly day)
    {
        if (dossierId.HasValue)
        {
            if (!isToday) return $"De #b{{verloopdatum}} van dossier #d{{{dossierId}}} - '#i{{{dossierName}}}' is op #b{{{day} verstreken}}.";
            return $"De #b{{verloopdatum}} van dossier #d{{{dossierId}}} - '#i{{{dossierName}}}' #b{{verstrijkt op {day}}}.";
        }

        if (!isToday) return $"De #b{{verloopdatum}} van dossier - '#i{{{dossierName}}}' is op #b{{{day} verstreken}}.";
        return $"De #b{{verloopdatum}} van dossier - '#i{{{dossierName}}}' #b{{verstrijkt op {day}}}.";
    }
}
