namespace Brateria.Users.DbModel;

/// <summary>
/// A group of the identity provider within one virtual tenant; its role flags are granted to the
/// members that carry the group in their claims. ExternalId is stored in lower case.
/// </summary>
public class Group
{
    public Guid Id { get; set; }

    public string Name { get; set; } = null!;

    public string ExternalId { get; set; } = null!;

    public Guid IdpTenantId { get; set; }

    public Guid VirtualTenantId { get; set; }

    public VirtualTenant VirtualTenant { get; set; } = null!;

    public bool IsTenantAdministrator { get; set; }

    public bool IsTenantCoordinator { get; set; }

    public bool IsTenantHandler { get; set; }

    public bool IsReadOnly { get; set; }

    public ICollection<IdPUser> IdPUsers { get; set; } = new List<IdPUser>();
}
