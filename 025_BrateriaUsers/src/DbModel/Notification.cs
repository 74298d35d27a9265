namespace Brateria.Users.DbModel;

/// <summary>
/// A message for one user; it starts unread and is marked read once it has been fetched.
/// </summary>
public class Notification
{
    public Guid Id { get; set; }

    public Guid UserId { get; set; }

    public User User { get; set; } = null!;

    public string Message { get; set; } = null!;

    public NotificationType NotificationType { get; set; }

    public DateTime TimeStamp { get; set; }

    public bool IsRead { get; set; }
}
