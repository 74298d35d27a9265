namespace Brateria.Users.DbModel;

/// <summary>
/// A tenant of the identity provider. Id is the row key; TenantId is the identity provider's own
/// tenant id, the value the sign-in claims carry.
/// </summary>
public class IdPTenant
{
    public Guid Id { get; set; }

    public string Name { get; set; } = null!;

    public Guid TenantId { get; set; }
}
