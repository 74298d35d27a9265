namespace Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

/// <summary>
/// The ViewModel for DossierUserStatusConfigurationDto
/// </summary>
public class DossierStatusViewModel
{
    /// <summary>
    /// Gets the Id
    /// </summary>
    public string? Id { get; set; }

    /// <summary>
    /// Gets the Value
    /// </summary>
    public string? Value { get; set; }

    /// <summary>
    /// Gets or sets the key
    /// </summary>
    public Guid Key { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the value is active
    /// </summary>
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Gets or sets the displayType
    /// </summary>
    public int DisplayType { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the value is default
    /// </summary>
    public bool IsSystem { get; set; }

    /// <summary>
    /// Gets or sets a value indicating user status requires date
    /// </summary>
    public bool WithDate { get; set; }

    /// <summary>
    /// Gets or sets a value indicating user status is removable
    /// </summary>
    public bool IsRemovable { get; set; }
}
