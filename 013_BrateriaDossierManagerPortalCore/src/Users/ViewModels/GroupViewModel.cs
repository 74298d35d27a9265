/*
 * Mutable record of a group's ids, name and four nullable role flags, where a flag can be null as
 * distinct from false; ExternalGroupId is a string here, not a Guid.
 */
namespace Brateria.DossierManager.Portal.Core.Users.ViewModels;

public record GroupViewModel
{
    public Guid GroupId { get; set; }

    public string GroupName { get; set; } = null!;

    public string ExternalGroupId { get; set; } = null!;

    public Guid ExternalTenantId { get; set; }

    public bool? IsTenantAdministrator { get; set; }

    public bool? IsTenantCoordinator { get; set; }

    public bool? IsTenantHandler { get; set; }

    public bool? IsReadOnly { get; set; }
}
