namespace Brateria.Users.Contracts.V1.Notification.Enums;

/// <summary>
/// Numbering starts at 1, so the default 0 matches no named kind. Values serialize as numbers by
/// default, so keep existing ones unchanged.
/// </summary>
public enum NotificationType
{
  AddedToDossier = 1,
  DeadlineExpired = 2,
  StateExpired = 3,

  // The portal and the dossier messages name the same three kinds differently; these are the
  // same values under those names.
  UserAddedToDossier = AddedToDossier,
  User = AddedToDossier,
  DossierDeadlineExpired = DeadlineExpired,
  DossierExpired = DeadlineExpired,
  DossierStateExpired = StateExpired,
  DossierStatusChanged = StateExpired
}
