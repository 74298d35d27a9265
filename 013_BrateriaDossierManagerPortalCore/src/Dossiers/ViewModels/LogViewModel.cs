namespace Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

/// <summary>
/// The LogViewModel class
/// </summary>
public class LogViewModel
{
	/// <summary>
	/// Gets or sets the message for a log entry
	/// </summary>
	public string Message { get; set; }

	/// <summary>
	/// Gets or sets the timestamp for this log entry
	/// </summary>
	public DateTime TimeStamp { get; set; }
}
