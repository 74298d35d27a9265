namespace Brateria.DossierManager.Portal.Core.Exports.Settings;

/// <summary>
/// Feature flag and token options for the tracked export download flow.
/// </summary>
public sealed class TrackedExportSettings
{
    public bool UseTrackedFlow { get; set; }

    /// <summary>
    /// Hours added to the issue time to set a token's expiry; the default of 12 applies when
    /// configuration omits it.
    /// </summary>
    public int DownloadTokenLifetimeHours { get; set; } = 12;
}
