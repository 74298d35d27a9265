using Brateria.DossierManager.Portal.Core.Users.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

/// <summary>
/// The ViewModel for a job
/// </summary>
public class JobViewModel
{
    /// <summary>
    /// Gets or sets the unique identifier for this instance
    /// </summary>
    public Guid DownloadId { get; set; }

    /// <summary>
    /// Gets or sets the state of the job
    /// </summary>
    public ComposeLogJobStateViewModel State { get; set; }

    /// <summary>
    /// Gets or sets the user who enqueued the job
    /// </summary>
    public DossierUserViewModel EnqueuedBy { get; set; } = null!;

    /// <summary>
    /// Gets or sets the timestamp indicating when the operation was enqueued
    /// </summary>
    public DateTimeOffset EnqueuedTime { get; set; }
}
