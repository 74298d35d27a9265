/*
 * Creates, counts, pages, marks and deletes notifications through the users database context.
 * Notifications are reached either by their user id or, through the linked User, by an IdP user
 * id. Two private query builders hold those filters, so the paged and counting methods work on the
 * same rows. Each write saves at once.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Users.Context;
using Brateria.Users.DbModel;

namespace Brateria.Users.Repository;
[ScopedLifetime]
internal sealed class NotificationRepository : INotificationRepository
{
    private readonly IUsersDbContext _context;
    public NotificationRepository(IUsersDbContext context)
    {
        _context = context;
    }
    public async Task<Guid> CreateNotification(Notification notification)
    {
        _context.Notifications.Add(notification);
        await _context.SaveChangesAsync();
        return notification.Id;
    }

    /// <summary>
    /// Counts only the user's unread notifications.
    /// </summary>
    public async Task<int> GetNewNotificationsForUser(Guid userId)
    {
        return await _context.Notifications.Where(x => x.UserId == userId)
            .CountAsync(x => !x.IsRead);
    }

    public async Task<IEnumerable<Notification>> GetNotificationsForIdpUser(
        Guid idpUserId, int PageSize, int PageNumber)
    {
        // Page numbers start at zero: PageSize 20 and PageNumber 2 skip 40 rows and return rows 41
        // to 60, newest first by TimeStamp.
        int skipItems = PageSize * PageNumber;
        return await GetNotificationsForIdPUserQuery(idpUserId)
            .OrderByDescending(x => x.TimeStamp) 
            .Skip(skipItems)
            .Take(PageSize)
            .ToListAsync();
    }

    public async Task<IEnumerable<Notification>> GetNotificationsForUser(Guid userId, int PageSize, int PageNumber)
    {
        var skipItems = PageSize * PageNumber;
        return await GetNotificationsForUserQuery(userId)
            .OrderByDescending(x => x.TimeStamp) 
            .Skip(skipItems)
            .Take(PageSize)
            .ToListAsync();
    }

    private IQueryable<Notification> GetNotificationsForUserQuery(Guid userId)
    {
        return _context.Notifications.Where(x => x.UserId == userId);
    }

    private IQueryable<Notification> GetNotificationsForIdPUserQuery(Guid idpUserId)
    {
        // Matches every user row whose IdPUserId equals the argument, so the notifications of all
        // users linked to that IdP user are combined.
        return _context.Notifications.Include(n => n.User).Where(x => x.User.IdPUserId == idpUserId);
    }
    
    public async Task<int> GetNumberOfNotificationsForIdPUser(Guid idpUserId)
    {
        return await GetNotificationsForIdPUserQuery(idpUserId).CountAsync();
    }

    public async Task<int> GetNumberOfNotificationsForUser(Guid userId)
    {
        return await GetNotificationsForUserQuery(userId).CountAsync();
    }

    public async Task SetIsRead(Guid notificationId, bool isRead)
    {
        // FindAsync can return an already tracked instance without querying the database; a
        // missing id throws KeyNotFoundException.
        var notification = await _context.Notifications.FindAsync(notificationId) ?? throw new KeyNotFoundException($"Notification with id {notificationId} not found");
        notification.IsRead = isRead;
        _context.Notifications.Update(notification);
        await _context.SaveChangesAsync();
    }

    public async Task<IReadOnlyCollection<Guid>> DeleteNotificationsForUser(IReadOnlyCollection<Guid> notificationIds, Guid userId)
    {
        // Only ids that belong to userId are loaded, so unknown ids and ids of other users are
        // skipped and left out of the returned list.
        var notifications = await _context.Notifications
            .Where(notification => notificationIds.Contains(notification.Id) && notification.UserId == userId)
            .ToListAsync();
        
        var deletedNotificationIds = notifications
            .Select(notification => notification.Id).ToList();
        
        _context.Notifications.RemoveRange(notifications);
        await _context.SaveChangesAsync();
        
        return deletedNotificationIds;
    }
}
