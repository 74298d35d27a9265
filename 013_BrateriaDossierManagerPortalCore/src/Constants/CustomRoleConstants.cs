/*
 * Defines role-name string constants, each equal to its own member name; IsReadOnly stands apart
 * from the five tenant and admin entries.
 */
namespace Brateria.DossierManager.Portal.Core.Constants;

public class CustomRoleConstants
{
    public const string IsGlobalAdmin = "IsGlobalAdmin";
    public const string IsIdpTenantAdmin = "IsIdpTenantAdmin";
    public const string IsTenantAdministrator = "IsTenantAdministrator";
    public const string IsTenantCoordinator = "IsTenantCoordinator";
    public const string IsTenantHandler = "IsTenantHandler";

    public const string IsReadOnly = "IsReadOnly";
}
