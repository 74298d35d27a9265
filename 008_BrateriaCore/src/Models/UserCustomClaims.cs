namespace Brateria.Core.Models;

/// <summary>
/// Represents user claims.
/// </summary>
public class UserCustomClaims
{
    /// <summary>
    /// Gets or sets the object identifier.
    /// </summary>
    public Guid? UserExternalId { get; init; }

    /// <summary>
    /// Null when the "VirtualTenantId" claim is missing or is not a GUID, so callers must handle a
    /// user without a tenant.
    /// </summary>
    public Guid? VirtualTenantId { get; init; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is global administrator.
    /// </summary>
    public required bool IsGlobalAdmin { get; init; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is idp tenant administrator.
    /// </summary>
    public required bool IsIdpTenantAdmin { get; init; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is tenant administrator.
    /// </summary>
    public required bool IsTenantAdministrator { get; init; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is tenant coordinator.
    /// </summary>
    public required bool IsTenantCoordinator { get; init; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is tenant handler.
    /// </summary>
    public required bool IsTenantHandler { get; init; }

    /// <summary>
    /// Required like the role flags but settable after init. GetUserClaims supplies an empty list,
    /// never null, when no groups exist.
    /// </summary>
    public required List<string> Groups { get; set; }
}
