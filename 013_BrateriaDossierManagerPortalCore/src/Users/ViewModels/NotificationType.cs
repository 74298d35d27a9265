/*
 * Lists the notification kinds; values start at 1, so 0 names no kind.
 */
namespace Brateria.DossierManager.Portal.Core.Users.ViewModels;

public enum NotificationType
{
    UserAddedToDossier = 1,
    DossierDeadlineExpired = 2,
    DossierStateExpired = 3,
    CollaboratorInvited = 4,
    SignatureRequestAccepted = 5,
    SignatureRequestDeclined = 6
}
