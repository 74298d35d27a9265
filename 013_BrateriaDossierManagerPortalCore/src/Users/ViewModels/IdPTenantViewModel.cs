/*
 * Mutable record pairing an IdP tenant's Guid id with its name, which starts as null.
 */
namespace Brateria.DossierManager.Portal.Core.Users.ViewModels;

public record IdPTenantViewModel
{
    public Guid IdPTenantId { get; set; }

    public string IdPTenantName { get; set; } = null!;
}
