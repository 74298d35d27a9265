using System.Diagnostics.CodeAnalysis;
using Brateria.DossierManager.Portal.Core.Settings.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Subsets.ViewModels;

/// <summary>
/// ViewModel for a Subset list item
/// </summary>
public record SubsetListItemViewModel
{
    /// <summary>
    /// Whether this subset is selected in the list.
    /// </summary>
    public required bool IsSelected { get; set; }

    /// <summary>
    /// Subset ID
    /// </summary>
    public required Guid Id { get; init; }

    /// <summary>
    /// Name of the subset
    /// </summary>
    public required string SubsetName { get; init; }

    /// <summary>
    /// User's status for this subset (Active/Inactive).
    /// </summary>
    public required MasterdataViewModel UserStatus { get; set; }

    /// <summary>
    /// Optional user comment
    /// </summary>
    public string? Comment { get; init; }

    /// <summary>
    /// Optional tags
    /// </summary>
    public string[]? Tags { get; init; }
}
