/*
 * Turns a queued pending notification into per-user notifications once a dossier's user status end
 * date has arrived or passed. After Feed stores the notification, HandlePublish loads the dossier
 * for its tenant. A dossier without an end date has its pending notification deleted; otherwise
 * the notification is marked checked. Once the end date is today or earlier, the dossier's current
 * status is looked up in the tenant's status list. Only a status flagged WithDate notifies the
 * assigned users, the creator and all group members, one CreateNotificationCommand each.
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
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Query;
using Brateria.Users.Contracts.V1.Notification.Command;
using Brateria.Users.Contracts.V1.Notification.Dto;
using Brateria.Users.Contracts.V1.User.Query;

namespace Brateria.Dossiers.V1.Dossier.MessageHandlers;

[ScopedLifetime]
internal sealed class DossierStateExpiringMessageHandler(
    ISender sender,
    IDossierRepository repository,
    IPendingNotificationService pendingNotificationService) : IMessageHandler<PendingNotification>
{
    private readonly ISender _sender = sender;
    private readonly IDossierRepository _repository = repository;
    private readonly IPendingNotificationService _pendingNotificationService = pendingNotificationService;

    private PendingNotification? _pendingNotification;

    /// <summary>
    /// Status label put into the message. It starts as 'Termijn' and is replaced by the matched
    /// status's Value when that is non-null. Because it is an instance member, a replaced value
    /// stays for later calls on the same instance.
    /// </summary>
    private string _deadlineType { get; set; } = "Termijn";
    
    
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
            await _pendingNotificationService.DeletePendingNotification(_pendingNotification.Id);
            throw new RequiredPropertyIsNullException(nameof(dossier));
        }

        var today = DateOnly.FromDateTime(DateTime.Now);
        
        // With no end date, the pending notification is deleted rather than marked checked, and
        // nothing is sent.
        if (dossier.UserStatusEndDate == null)
        {
            await _pendingNotificationService.DeletePendingNotification(_pendingNotification.Id);
            return;
        }
        
        await _pendingNotificationService.UpdateLastChecked(_pendingNotification.Id);

        // Example: an end date two days ahead returns here after the checked stamp, an end date of
        // today sends the 'verstrijkt op' text, and an earlier date sends the 'verstreken' text.
        if (dossier.UserStatusEndDate > today) return;
        
        // The status list is requested for the dossier's tenant with FromSystem set, unlike the
        // parameterless query in the update handler.
        var userStatusQuery = new GetDossierUserStatusesQuery()
        {
            VirtualTenantId = dossier.Tenant.ExternalId,
            FromSystem = true
        };

        // SingleOrDefault yields null when the dossier's key has no match, which sends nothing. It
        // throws when the key matches more than one status.
        var state = (await _sender.Send(userStatusQuery))
            .Where(x => x.Key == dossier.UserStatusKey)
            .SingleOrDefault();
        
        if (state != null)
        {
            // Only a status with WithDate true sends notifications; null or false ends the call
            // without sending.
            if (state.WithDate != null && state.WithDate.Value)
            {
                var users = dossier.AssignedUsers.Select(x => x.ExternalId).ToList();
                _deadlineType = state.Value != null ? state.Value : _deadlineType;
                users.Add(dossier.CreatedByUser.ExternalId);
                var groupIds = dossier.Groups.Select(x => x.ExternalId).ToList();
                var groupUsers = await GetGroupUsers(groupIds);
                users.AddRange(groupUsers);
                users = users.Distinct().ToList();
                
                if (dossier.UserStatusEndDate == today)
                {
                    await SendForUsers(users, dossier.Name, true, dossier.UserStatusEndDate!.Value);
                    return;
                }

                await SendForUsers(users, dossier.Name, false, dossier.UserStatusEndDate!.Value);    
            }
        }
    }

    private async Task SendForUsers(List<Guid> users, string dossierName, bool isToday, DateOnly date)
    {
        foreach (var userId in users ?? [])
        {
            // Typed DossierStatusChanged, with one command per recipient, each carrying the
            // IsTenantCoordinator role and the fed notification's DossierId.
            var command = new CreateNotificationCommand
            {
                Notification = new CreateNotificationRequestDto
                {
                    Type = Users.Contracts.V1.Notification.Enums.NotificationType.DossierStatusChanged,
                    UserId = userId,
                    Message = CreateMessage(dossierName, _pendingNotification!.DossierId, _deadlineType, isToday, date),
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
    /// Uses the same message shapes as the deadline handler, but the #b part holds the status label
    /// instead of a fixed word. Without a dossier id, the #d part and its dash are dropped.
    /// </summary>
    private static string CreateMessage(string dossierName, int? dossierId, string? deadlineType, bool isToday, DateOnly day)
    {
        if (dossierId.HasValue)
        {
            if (!isToday) return $"De status  #b{{{deadlineType}}} van dossier #d{{{dossierId}}} - '#i{{{dossierName}}}' is op #b{{{day} verstreken}}.";
            return $"De status  #b{{{deadlineType}}} van dossier #d{{{dossierId}}} - '#i{{{dossierName}}}' #b{{verstrijkt op {day}}}.";
        }

        if (!isToday) return $"De status  #b{{{deadlineType}}} van dossier '#i{{{dossierName}}}' is op #b{{{day} verstreken}}.";
        return $"De status  #b{{{deadlineType}}} van dossier '#i{{{dossierName}}}' #b{{verstrijkt op {day}}}.";
    }
}
