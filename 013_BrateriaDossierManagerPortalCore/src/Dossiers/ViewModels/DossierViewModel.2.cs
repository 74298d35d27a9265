using Brateria.DossierManager.Portal.Core.Users.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

/// <summary>
/// ViewModel for a Dossier without documents
/// </summary>
public class DossierViewModel
{
    /// <summary>
    /// Gets or sets the Id
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the DossierName of the dossier
    /// </summary>
    public string DossierName { get; set; } = null!;

    /// <summary>
    /// Gets or sets the ApplicantName of the dossier
    /// </summary>
    public string ApplicantName { get; set; } = null!;

    /// <summary>
    /// Gets or sets the Deadline of the dossier
    /// </summary>
    public DateOnly Deadline { get; set; }

    /// <summary>
    /// Gets or sets the Status of the dossier
    /// </summary>
    public DossierStatusViewModel UserStatus { get; set; } = null!;

    /// <summary>
    /// Gets or sets the StatusEndDate of the dossier
    /// </summary>
    public DateOnly? UserStatusEndDate { get; set; }

    /// <summary>
    /// Gets or sets the Comment of the dossier
    /// </summary>
    public string? Comment { get; set; }

    /// <summary>
    /// Gets or sets the Tags of the dossier
    /// </summary>
    public string? Tags { get; set; }

    /// <summary>
    /// Gets or sets the AssignedUsers of the dossier
    /// </summary>
    public IEnumerable<DossierUserViewModel>? AssignedUsers { get; set; }

    /// <summary>
    /// Gets or sets the CreatedByUserId of the dossier
    /// </summary>
    public int CreatedByUserId { get; set; }

    /// <summary>
    /// Gets or sets the CreatedAt of the dossier
    /// </summary>
    public DateTime CreatedAt { get; set; }

    /// <summary>
    /// Gets or sets the external export state of the dossier
    /// </summary>
    public bool? ExternalExport { get; set; }

    /// <summary>
    /// Gets or sets the external tenant id of the dossier
    /// </summary>
    public Guid ExternalTenantId { get; set; }

    /// <summary>
    /// Gets or sets the external id of the person who created the dossier
    /// </summary>
    public Guid CreatedByExternalId { get; set; }

    /// <summary>
    /// Gets or sets the state of the ProgressPercentage field
    /// </summary>
    public double? ProgressPercentage { get; set; }

    /// <summary>
    /// Gets or sets the state of the Deduplicate field
    /// </summary>
    public bool? Deduplicate { get; set; }

    /// <summary>
    /// Gets or sets the DocumentCount of the dossier
    /// </summary>
    public int? DocumentCount { get; set; }
}
