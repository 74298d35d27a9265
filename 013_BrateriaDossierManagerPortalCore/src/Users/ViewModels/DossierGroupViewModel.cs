/*
 * Mutable record pairing an integer group id with a Guid external group id.
 */
namespace Brateria.DossierManager.Portal.Core.Users.ViewModels;

public record DossierGroupViewModel
{
    public int GroupId { get; set; }

    public Guid ExternalGroupId { get; set; }
}
