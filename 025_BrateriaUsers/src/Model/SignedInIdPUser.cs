/*
 * Holds a signed-in user's name, unique identifier, tenant and groups, all required at
 * construction.
 */
namespace Brateria.Users.Model;

public sealed record SignedInIdPUser
{
    public required string UserName { get; set; }
    public required string UserUniqueIdentifier { get; set; }
    public required Guid TenantId { get; set; }
    /// <summary>
    /// Record equality compares this list by reference, so identical group contents alone won't
    /// make instances equal.
    /// </summary>
    public required List<string> Groups { get; set; }
}
