namespace Brateria.DossierManager.Api.Security;

/// <summary>
/// Role names as the role claims of a signed-in user carry them; used in the [Authorize] attributes.
/// </summary>
public static class DossierManagerRole
{
    public const string IsGlobalAdmin = "IsGlobalAdmin";
    public const string IsIdpTenantAdmin = "IsIdpTenantAdmin";
    public const string IsTenantAdministrator = "IsTenantAdministrator";
    public const string IsTenantCoordinator = "IsTenantCoordinator";
    public const string IsTenantHandler = "IsTenantHandler";
    public const string IsReadOnly = "IsReadOnly";
    public const string IsInternalUseOnly = "IsInternalUseOnly";
}

public static class IsGlobalAdmin
{
    public const string RoleName = DossierManagerRole.IsGlobalAdmin;
}

public static class IsIdpTenantAdmin
{
    public const string RoleName = DossierManagerRole.IsIdpTenantAdmin;
}

public static class IsTenantAdministrator
{
    public const string RoleName = DossierManagerRole.IsTenantAdministrator;
}

public static class IsTenantCoordinator
{
    public const string RoleName = DossierManagerRole.IsTenantCoordinator;
}

public static class IsTenantHandler
{
    public const string RoleName = DossierManagerRole.IsTenantHandler;
}

public static class IsReadOnly
{
    public const string RoleName = DossierManagerRole.IsReadOnly;
}

public static class IsInternalUseOnly
{
    public const string RoleName = DossierManagerRole.IsInternalUseOnly;
}

/// <summary>
/// The authentication scheme of external systems (API key plus user fields in the request).
/// </summary>
public static class ExternalSystem
{
    public const string SchemeName = "ExternalSystem";
}
