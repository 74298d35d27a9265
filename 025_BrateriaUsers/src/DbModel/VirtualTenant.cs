namespace Brateria.Users.DbModel;

/// <summary>
/// A tenant managed by this application under an identity-provider tenant; its users and groups
/// belong to it.
/// </summary>
public class VirtualTenant
{
    public Guid Id { get; set; }

    public Guid IdPTenantId { get; set; }

    public string Name { get; set; } = null!;

    public bool Deduplicate { get; set; }

    public ICollection<User> Users { get; set; } = new List<User>();

    public ICollection<Group> Groups { get; set; } = new List<Group>();
}
