namespace Brateria.Users.DbModel;

/// <summary>
/// The account of a login (IdPUser) in one virtual tenant, with its roles there. Removing a user
/// from a tenant deactivates the row instead of deleting it.
/// </summary>
public class User
{
    public Guid Id { get; set; }

    public Guid IdPUserId { get; set; }

    public IdPUser IdPUser { get; set; } = null!;

    public Guid VirtualTenantId { get; set; }

    public VirtualTenant VirtualTenant { get; set; } = null!;

    public bool IsActive { get; set; }

    public bool IsCurrentUserForLoginAccount { get; set; }

    public bool IsTenantAdministrator { get; set; }

    public bool IsTenantCoordinator { get; set; }

    public bool IsTenantHandler { get; set; }

    public bool IsReadOnly { get; set; }

    public ICollection<Notification> Notifications { get; set; } = new List<Notification>();
}
