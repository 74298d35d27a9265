/*
 * Notification kinds numbered 1 to 3; zero matches no member.
 */
namespace Brateria.Dossiers.Domain.Enums;

public enum NotificationType
{
    AddedToDossier = 1,
    DeadlineExpired = 2,
    StateExpired = 3
}
