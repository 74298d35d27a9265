using Brateria.DossierManager.Portal.Core.Settings.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Subsets.ViewModels;

/// <summary>
/// ViewModel for a Subset (used on details page)
/// </summary>
public record SubsetViewModel
{
    /// <summary>
    /// Subset ID
    /// </summary>
    public required Guid Id { get; set; }

    /// <summary>
    /// Name of the subset
    /// </summary>
    public required string SubsetName { get; set; }

    /// <summary>
    /// Creation date and time
    /// </summary>
    public required DateTime CreatedAt { get; set; }

    /// <summary>
    /// User's status for this subset (Active/Inactive).
    /// </summary>
    public required MasterdataViewModel UserStatus { get; set; }

    /// <summary>
    /// Optional user comment
    /// </summary>
    public string? Comment { get; set; }

    /// <summary>
    /// Optional tags
    /// </summary>
    public string[]? Tags { get; set; }
}
