namespace Brateria.DossierManager.Portal.Core.Users.ViewModels;

/// <summary>
/// A user as the dossiers service knows it (an assigned user of a dossier).
/// </summary>
public record DossierUserViewModel
{
    public int Id { get; set; }

    public Guid ExternalId { get; set; }

    public int TenantId { get; set; }
}
