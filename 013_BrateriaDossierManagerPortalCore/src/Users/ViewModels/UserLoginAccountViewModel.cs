#nullable enable
using System;

namespace Brateria.DossierManager.Portal.Core.Users.ViewModels;

/// <summary>
/// Every required member must be set in the object initializer or the code won't compile. Only the
/// two ids can be reassigned afterwards, and record equality compares every property.
/// </summary>
public record UserLoginAccountViewModel
{
    // Precondition: must not be null
    public required Guid UserLoginAccountId { get; set; }

    // Precondition: must not be null
    public required Guid IdPTenantId { get; set; }

    // Precondition: can be null
    public Guid? ExternalUserId { get; init; }

    // Precondition: can be null
    public Guid? ExternalTenantId { get; init; }

    // Precondition: must not be null
    public required string UserName { get; init; }

    // Precondition: must not be null
    public required bool IsGlobalAdmin { get; init; }

    // Precondition: must not be null
    public required bool IsIdpTenantAdmin { get; init; }

    // Precondition: must not be null
    public required bool IsTenantAdministrator { get; init; }

    // Precondition: must not be null
    public required bool IsTenantCoordinator { get; init; }

    // Precondition: must not be null
    public required bool IsTenantHandler { get; init; }

    // Precondition: must not be null
    public required bool IsReadOnly { get; init; }

}
