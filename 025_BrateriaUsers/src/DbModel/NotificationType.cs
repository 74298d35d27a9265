/*
 * Kinds of notification a user can receive, with fixed numeric values starting at one.
 */
namespace Brateria.Users.DbModel;

public enum NotificationType
{
    AddedToDossier = 1,
    DeadlineExpired = 2,
    StateExpired = 3

}
