namespace Brateria.DossierManager.Portal.Core.Documents.ViewModels;

/// <summary>
/// Document Activity ViewModel
/// </summary>
public class ActivityViewModel
{
    /// <summary>
    /// Unique Identifier for Document Activity Log Entry
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Timestamp for Document Activity Log Entry
    /// </summary>
    public DateTime TimeStamp { get; set; }

    /// <summary>
    /// The UserName of the Person performing the activity
    /// </summary>
    public string? UserName { get; set; }

    /// <summary>
    /// IP Address of the Person performing the activity
    /// </summary>
    public string? IpAddress { get; set; }

    /// <summary>
    /// Document Activity Log Type
    /// </summary>
    public DocumentActivityType Type { get; set; }
}
