/*
 * Holds string names for custom claims, such as user identifiers, tenant ids, user name and
 * groups; each value equals its constant's name.
 */
namespace Brateria.Core.Constants;

public class CustomClaimConstants
{
  public const string UserUniqueIdentifier = "UserUniqueIdentifier";
  public const string UserExternalId = "UserExternalId";
  public const string IdentityProviderTenantId = "IdentityProviderTenantId";
  public const string VirtualTenantId = "VirtualTenantId";
  public const string UserName = "UserName";
  public const string Groups = "Groups";
}
