/*
 * Holds string names for custom roles, from global admin through tenant roles to read-only and
 * internal-use-only; each value equals its constant's name.
 */
namespace Brateria.Core.Constants;

public class CustomRoleConstants
{
  public const string IsGlobalAdmin = "IsGlobalAdmin";
  public const string IsIdpTenantAdmin = "IsIdpTenantAdmin";
  public const string IsTenantAdministrator = "IsTenantAdministrator";
  public const string IsTenantCoordinator = "IsTenantCoordinator";
  public const string IsTenantHandler = "IsTenantHandler";
  public const string IsReadOnly = "IsReadOnly";
  public const string IsInternalUseOnly = "IsInternalUseOnly";
}
