using System;

namespace Brateria.DossierManager.Portal.Core.Users.ViewModels;

/// <summary>
/// Nothing here is required, so omitted members keep their defaults and the nullable role flags
/// stay null rather than false.
/// </summary>
public record UserViewModel
{
    // Precondition: must not be null
    public Guid UserLoginAccountId { get; set; }

    // Precondition: must not be null
    public Guid ExternalUserId { get; set; }

    // Precondition: can be null
    public Guid? ExternalTenantId { get; set; }

    public string? UserName { get; set; }

    public bool? IsTenantAdministrator { get; set; }

    public bool? IsTenantCoordinator { get; set; }

    public bool? IsTenantHandler { get; set; }

    public bool? IsReadOnly { get; set; }

    public TenantViewModel? Tenant { get; set; }

    public int NumberOfNewNotifications { get; set; }
}
