/*
 * Abstracts the users database context. It exposes entity sets for tenants, users, groups and
 * notifications, plus an asynchronous save that returns the number of entries written.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Users.DbModel;
using System.Threading;
using System.Threading.Tasks;


namespace Brateria.Users.Context;

internal interface IUsersDbContext
{
    DbSet<IdPTenant> IdPTenants { get; }
    DbSet<VirtualTenant> VirtualTenants { get; }
    DbSet<User> Users { get; }
    DbSet<IdPUser> IdPUsers { get; }
    DbSet<Group> Groups { get; }
    DbSet<Notification> Notifications { get; }
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
