/*
 * Sends notifications about a user being added to a dossier, then removes the pending record that
 * triggered them. Feed stores the pending notification on the instance, and HandlePublish must be
 * called after it. HandlePublish validates the record, loads the dossier by tenant and id,
 * notifies each listed user, then notifies members of the optional group other than the dossier's
 * assigned users and creator. All sends go through the mediator, and the pending record is deleted
 * only after every send completes without throwing.
 */
using MediatR;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Abstractions;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Users.Contracts.V1.Notification.Command;
using Brateria.Users.Contracts.V1.User.Query;

namespace Brateria.Dossiers.V1.Dossier.MessageHandlers;

[ScopedLifetime]
internal sealed class AddedToDossierMessageHandler : IMessageHandler<PendingNotification?>
{
	private readonly ISender _sender;
    private readonly IDossierRepository _repository;
    private readonly IPendingNotificationService _pendingNotificationService;
	/// <summary>
	/// Set by Feed and read by HandlePublish and both send helpers, which depend on HandlePublish's
	/// null checks before using the ! operator.
	/// </summary>
	private PendingNotification? _pendingNotification;

	public AddedToDossierMessageHandler(ISender sender, IDossierRepository repository, IPendingNotificationService pendingNotificationService)
	{
        _sender = sender;
        _repository = repository;
		_pendingNotificationService = pendingNotificationService;
    }
    
    public void Feed(PendingNotification? notification)
    {
        // Although the parameter type is nullable, null is rejected here at once rather than later
        // in HandlePublish.
        _pendingNotification = notification ?? throw new ArgumentNullException(nameof(notification));
    }
    
    public async Task HandlePublish()
    {
        if (_pendingNotification is null)
        {
            throw new RequiredPropertyIsNullException(nameof(_pendingNotification));
        }

        if (!_pendingNotification.DossierId.HasValue)
        {
			throw new RequiredPropertyIsNullException(nameof(_pendingNotification.DossierId));
		}

        if (_pendingNotification.UserIds is null)
        {
            throw new RequiredPropertyIsNullException(nameof(_pendingNotification.UserIds));
        }

        var dossier = await _repository.GetDossierByIdAsync(_pendingNotification.TenantId, _pendingNotification.DossierId.Value);

        // A missing dossier throws, which also skips the delete at the end, so the pending record
        // stays stored.
        if (dossier is null)
        {
			throw new RequiredPropertyIsNullException(nameof(dossier));
		}

        // Direct recipients come from the pending record's UserIds, not from the dossier's users.
        await SendForUsers(dossier.Name);
        
        // Exclusion list for the group pass: the external ids of the assigned users plus the
        // creator's. Duplicates do no harm because the list is only used for Contains.
        var userIds = new List<Guid>();
        userIds.AddRange(dossier.AssignedUsers.Select(u => u.ExternalId).ToList());
        userIds.Add(dossier.CreatedByUser.ExternalId);
        await SendForGroups(userIds, dossier.Name);
        
        // Reached only after both send passes finish, so an exception in either leaves the pending
        // notification in place.
        await _pendingNotificationService.DeletePendingNotification(_pendingNotification.Id);
        return;
    }

    private async Task SendForUsers(string dossierName)
    {
        // The empty fallback makes a null list send nothing instead of throwing.
        foreach (var userId in _pendingNotification!.UserIds ?? [])
        {
            var createNotificationCommand = new CreateNotificationCommand
            {
                Notification = new Brateria.Users.Contracts.V1.Notification.Dto.CreateNotificationRequestDto
                {
                    Type = Brateria.Users.Contracts.V1.Notification.Enums.NotificationType.User,
                    UserId = userId,
                    Message = CreateMessage(dossierName, _pendingNotification.DossierId),
                    TimeStamp = _pendingNotification.Created,
                },
            };

            await _sender.Send(createNotificationCommand);
        }
    }

    private async Task SendForGroups(List<Guid> userIds, string dossierName)
    {
        // Without a GroupId, no group members are queried and nothing is sent.
        if (_pendingNotification!.GroupId.HasValue)
        {
            var getUsersForGroupQuery = new GetUsersForGroupQuery()
            {
                ExternalGroupId = _pendingNotification.GroupId.Value,
            };
            var dossierUsers = await _sender.Send(getUsersForGroupQuery);

            foreach (var userId in dossierUsers)
            {
                // Group members already in the exclusion list are skipped, each by a linear scan
                // of that list.
                if (!userIds.Contains(userId))
                {
                    var createNotificationCommand = new CreateNotificationCommand
                    {
                        Notification = new Brateria.Users.Contracts.V1.Notification.Dto.CreateNotificationRequestDto
                        {
                            Type = Brateria.Users.Contracts.V1.Notification.Enums.NotificationType.User,
                            UserId = userId,
                            Message = CreateMessage(dossierName, _pendingNotification.DossierId),
                            TimeStamp = _pendingNotification.Created,
                        },
                    };

                    await _sender.Send(createNotificationCommand);
                }
            }
        }
    }
    
    /// <summary>
    /// Doubled braces are literal in the interpolated string, so id 42 and name Plan give "...
    /// #b{toegevoegd} aan dossier #d{42} - '#i{Plan}'". Without an id the #d segment is left out.
    /// The name is inserted as given.
    /// </summary>
    private static string CreateMessage(string dossierName, int? dossierId)
    {
        if (dossierId.HasValue)
        {
            return $"Je bent #b{{toegevoegd}} aan dossier #d{{{dossierId}}} - '#i{{{dossierName}}}'";
        }

        return "Je bent #b{toegevoegd} aan dossier - '#i{" + dossierName + "}'";
    }
}
