/*
 * A user's name, external Guid id and an optional, nullable IdP tenant id.
 */
namespace Brateria.DossierManager.Portal.Core.Users.ViewModels;

public record IdPUserViewModel
{
    public string UserName { get; set; } = null!;

    public Guid ExternalUserId { get; set; }

    public Guid? IdpTenantId { get; set; }
}
