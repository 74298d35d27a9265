namespace Brateria.DossierManager.Portal.ComponentLibrary.Exports;

/// <summary>
/// Where an export stands. None is the options screen before anything was started.
/// </summary>
public enum ExportDialogStateKind
{
    None,
    Preparing,
    Queued,
    InProgress,
    Ready,
    Completed,
    Downloading,
    Error,

    InQueue = Queued,

    // The names the portal's export coordinator and dialog host use for the same states.
    Idle = None,
    Options = None,
    Submitted = Queued,
    Running = InProgress,
    ReadyForDownload = Ready,
    Failed = Error
}
