using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Users.DbModel;

/// <summary>
/// A login account of the identity provider. It has one User per virtual tenant it belongs to;
/// the one marked IsCurrentUserForLoginAccount is the account the login works in.
/// </summary>
public class IdPUser
{
    public Guid Id { get; set; }

    public Guid IdPTenantId { get; set; }

    public IdPTenant IdPTenant { get; set; } = null!;

    public string UserName { get; set; } = null!;

    public string UserUniqueIdentifier { get; set; } = null!;

    public bool IsGlobalAdmin { get; set; }

    public bool IsIdpTenantAdmin { get; set; }

    public ICollection<User> Users { get; set; } = new List<User>();

    public ICollection<Group> Groups { get; set; } = new List<Group>();

    /// <summary>
    /// The user account of the loaded Users that the login currently works in; null when Users is
    /// not loaded or holds none marked current.
    /// </summary>
    [NotMapped]
    public User? CurrentUser => Users.FirstOrDefault(u => u.IsCurrentUserForLoginAccount);
}
