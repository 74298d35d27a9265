namespace Brateria.DossierManager.Portal.Core.Users.ViewModels;

public record NotificationViewModel
{
    public Guid? Id { get; set; }

    public string Message { get; set; } = "";

    /// <summary>
    /// Optional longer text shown under the message.
    /// </summary>
    public string? Description { get; set; }

    public bool IsRead { get; set; }

    public DateTime TimeStamp { get; set; }

    public NotificationType NotificationType { get; set; }
}
