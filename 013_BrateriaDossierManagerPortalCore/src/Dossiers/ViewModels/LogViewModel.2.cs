namespace Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

/// <summary>
/// Represents a log entry with a message and timestamp.
/// </summary>
/// <remarks>This class is typically used to capture log information for auditing, debugging, or monitoring
/// purposes. Instances can be serialized for storage or transmission.</remarks>
public class LogViewModel
{
    /// <summary>
    /// Gets the timestamp indicating when the event occurred.
    /// </summary>
    public DateTime TimeStamp { get; init; }

    /// <summary>
    /// Gets the message associated with this instance.
    /// </summary>
    public string Message { get; init; } = null!;
}
