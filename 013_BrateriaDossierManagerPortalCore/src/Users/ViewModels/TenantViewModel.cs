namespace Brateria.DossierManager.Portal.Core.Users.ViewModels;

/// <summary>
/// A virtual tenant of an IdP tenant.
/// </summary>
public record TenantViewModel
{
    public Guid TenantId { get; set; }

    public string TenantName { get; set; } = null!;

    public Guid IdpTenantId { get; set; }

    public bool DeduplicateDossiers { get; set; }
}
