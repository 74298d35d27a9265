/*
 * Tests notification handling in the Users service through UsersHost. This covers creation
 * filtered by roles, both per user and per group, reading pages that marks items read, counting
 * unread items, and the rule that a caller reads or deletes only the notifications of its own user
 * id. Setup seeds one virtual tenant with anna as a read-only handler and bob as an administrator.
 * It returns a principal for anna's account, which each test signs in before sending.
 */
using Brateria.Users.Contracts.V1.Notification.Command;
using Brateria.Users.Contracts.V1.Notification.Dto;
using NotificationType = Brateria.Users.Contracts.V1.Notification.Enums.NotificationType;
using Brateria.Users.Contracts.V1.Notification.Query;
using Brateria.Users.DbModel;

namespace Brateria.Tests.Users;

/// <summary>
/// Notifications (job U): role-filtered creation, paging that marks read, and the own-user rule.
/// </summary>
public class NotificationTests
{
    private static async Task<(UsersHost host, User handler, User other, System.Security.Claims.ClaimsPrincipal caller)> Setup()
    {
        var host = new UsersHost();
        var idp = new IdPTenant { Id = Guid.NewGuid(), TenantId = Guid.NewGuid(), Name = "Contoso" };
        var tenant = new VirtualTenant { Id = Guid.NewGuid(), IdPTenantId = idp.Id, Name = "Alpha" };
        var anna = new IdPUser { Id = Guid.NewGuid(), IdPTenantId = idp.Id, UserName = "anna", UserUniqueIdentifier = "uid-anna" };
        var bob = new IdPUser { Id = Guid.NewGuid(), IdPTenantId = idp.Id, UserName = "bob", UserUniqueIdentifier = "uid-bob" };
        var handler = new User { Id = Guid.NewGuid(), IdPUserId = anna.Id, VirtualTenantId = tenant.Id, IsActive = true, IsTenantHandler = true, IsReadOnly = true };
        var other = new User { Id = Guid.NewGuid(), IdPUserId = bob.Id, VirtualTenantId = tenant.Id, IsActive = true, IsTenantAdministrator = true };
        await host.Seed(c => { c.IdPTenants.Add(idp); c.VirtualTenants.Add(tenant); c.IdPUsers.AddRange(anna, bob); c.Users.AddRange(handler, other); });
        return (host, handler, other, UsersHost.Principal(idp.TenantId, "uid-anna", "anna", tenant.Id, handler.Id));
    }

    /// <summary>
    /// Passing null for roles gives a null Roles array, and as the first test shows, that means no
    /// role filter at all.
    /// </summary>
    private static CreateNotificationCommand Notify(Guid userId, string message, DateTime at, params string[]? roles) => new()
    {
        Notification = new CreateNotificationRequestDto { UserId = userId, Message = message, Type = NotificationType.AddedToDossier, TimeStamp = at, Roles = roles }
    };

    [Fact]
    public async Task Only_users_holding_a_listed_role_get_the_notification_and_reading_a_page_marks_it_read()
    {
        var (host, handler, _, caller) = await Setup();
        using var _ = host;
        // The caller is set here, in the test's own flow, so it reaches the handlers.
        host.SignIn(caller);
        var now = DateTime.UtcNow;

        // Read-only is no role here, so a filter on it matches nobody.
        var skipped = await host.Send(Notify(handler.Id, "for admins", now, "IsTenantAdministrator", "IsReadOnly"));
        var older = await host.Send(Notify(handler.Id, "older", now.AddMinutes(-5), "IsTenantHandler"));
        // Without roles, the notification is created whatever roles the user holds.
        var newer = await host.Send(Notify(handler.Id, "newer", now, null));

        // When no recipient qualifies, nothing is stored and the returned id is empty, which is
        // why the unread count below is 2.
        Assert.Equal(Guid.Empty, skipped.Id);
        Assert.NotEqual(Guid.Empty, older.Id);
        Assert.Equal(2, (await host.Send(new GetNumberOfUnreadNotificationsForUserQuery { UserId = handler.Id })).Total);

        // Pages are numbered from zero and sorted newest first, so page 0 with size 1 holds the
        // newer notification.
        var page = await host.Send(new GetNotificationsForUserQuery { UserId = handler.Id, PageSize = 1, PageNumber = 0 });

        var shown = Assert.Single(page.Notifications);
        Assert.Equal(newer.Id, shown.Id);
        // The returned item still shows as unread, yet reading the page marks it read, as the next
        // count shows.
        Assert.False(shown.IsRead);
        Assert.Equal(NotificationType.AddedToDossier, shown.Type);
        // Total counts all of the user's notifications, not only the unread ones or those on the
        // page.
        Assert.Equal(2, page.Total);
        Assert.Equal(1, (await host.Send(new GetNumberOfUnreadNotificationsForUserQuery { UserId = handler.Id })).Total);

        var secondPage = await host.Send(new GetNotificationsForUserQuery { UserId = handler.Id, PageSize = 1, PageNumber = 1 });
        Assert.Equal(older.Id, Assert.Single(secondPage.Notifications).Id);
    }

    [Fact]
    public async Task A_group_notification_reaches_members_whose_own_or_group_roles_match()
    {
        var (host, handler, other, caller) = await Setup();
        using var _ = host;
        host.SignIn(caller);
        // The group grants coordinator; anna (handler) and bob (administrator) are both members.
        var groupId = Guid.NewGuid();
        await host.Seed(c =>
        {
            var tenantId = c.Users.Single(u => u.Id == handler.Id).VirtualTenantId;
            var group = new Group { Id = groupId, Name = "Coordinators", ExternalId = "coordinators", IdpTenantId = Guid.NewGuid(), VirtualTenantId = tenantId, IsTenantCoordinator = true };
            c.Groups.Add(group);
            foreach (var login in c.IdPUsers.ToList()) login.Groups.Add(group);
        });

        // The coordinator role comes only from the group, so both members receive this one.
        await host.Send(new CreateNotificationForGroupCommand
        {
            Notification = new CreateNotificationForGroupRequestDto
            {
                GroupId = groupId, Message = "deadline", Type = NotificationType.DeadlineExpired, TimeStamp = DateTime.UtcNow,
                Roles = ["IsTenantCoordinator"]
            }
        });
        // Only anna holds the handler role, on her own account, so bob gets nothing here.
        await host.Send(new CreateNotificationForGroupCommand
        {
            Notification = new CreateNotificationForGroupRequestDto
            {
                GroupId = groupId, Message = "for handlers", Type = NotificationType.StateExpired, TimeStamp = DateTime.UtcNow,
                Roles = ["IsTenantHandler"]
            }
        });

        var received = await host.Read(c => c.Notifications.Select(n => new { n.UserId, n.Message }).ToList());
        // Three rows: two for the group role and one for the handler role, one row per recipient.
        Assert.Equal(3, received.Count);
        Assert.Contains(received, n => n.UserId == handler.Id && n.Message == "deadline");
        Assert.Contains(received, n => n.UserId == other.Id && n.Message == "deadline");
        Assert.Contains(received, n => n.UserId == handler.Id && n.Message == "for handlers");
    }

    [Fact]
    public async Task A_user_reads_and_deletes_only_their_own_notifications()
    {
        var (host, handler, other, caller) = await Setup();
        using var _ = host;
        host.SignIn(caller);
        var own = await host.Send(Notify(handler.Id, "own", DateTime.UtcNow, null));
        var foreign = await host.Send(Notify(other.Id, "foreign", DateTime.UtcNow, null));

        // Asking for another user's notifications is refused even though that user is in the same
        // tenant.
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() =>
            host.Send(new GetNotificationsForUserQuery { UserId = other.Id, PageSize = 10 }));
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() =>
            host.Send(new DeleteNotificationsForUserCommand { UserId = other.Id, NotificationIds = [foreign.Id] }));

        // Deleting under one's own user id removes only the ids that belong to that user, and the
        // foreign id is skipped without an error.
        var deleted = await host.Send(new DeleteNotificationsForUserCommand { UserId = handler.Id, NotificationIds = [own.Id, foreign.Id] });

        Assert.Equal(new[] { own.Id }, deleted.DeletedNotificationIds);
        // The other user's notification is still stored afterwards.
        Assert.Equal(new[] { foreign.Id }, await host.Read(c => c.Notifications.Select(n => n.Id).ToList()));
    }
}
