/*
 * Route strings for version 1 of the users API: each resource has a base path under
 * "api/users/v1/", and the shorter constants are single action segments with no slashes. Nothing
 * in the class ties a segment to its base path; only the prefix of the constant name does.
 */
namespace Brateria.Users.Contracts.V1.Constants;

public class UsersRouteConstants
{
  /// <summary>
  /// Base path for user actions; the User-prefixed segments below and AcquireToken follow it.
  /// </summary>
  public const string User = "api/users/v1/user";
  public const string UserUpdateRoles = "UpdateRoles";
  public const string RemoveUserFromTenant = "RemoveUser";
  public const string UserGetSignedInUser = "GetSignedInUser";
  public const string UserGetUsersBySignedInUser = "GetUsersBySignedInUser";
  public const string UserUpdateVirtualTenant = "UpdateVirtualTenant";
  public const string UserCreateSignedInUserLoginAccount = "CreateSignedInUserLoginAccount";
  public const string UserGetAll = "GetAll";
  public const string UserGetById = "GetById";
  public const string UserSetCurrentLoginAccount = "SetCurrentLoginAccount";
  public const string UserToggleLogUserClaims = "ToggleLogUserClaims";
  public const string AcquireToken = "AcquireToken";

  public const string IdPTenant = "api/users/v1/idPTenant";
  /// <summary>
  /// Values such as "GetAll" and "GetById" recur under several resources, so the constant's name,
  /// not its value, tells which resource is meant.
  /// </summary>
  public const string IdPTenantGetAll = "GetAll";
  public const string IdPTenantGetById = "GetById";

  public const string Tenant = "api/users/v1/tenant";
  public const string TenantGetById = "GetById";
  public const string TenantGetByIdPTenantId = "GetByIdPTenantId";
  public const string TenantUsersByTenant = "Users";

  public const string Group = "api/users/v1/group";
  public const string GroupGetForTenant = "GetByVirtualTenantId";
  public const string GroupUpdate = "Update";

  /// <summary>
  /// These Tenant-named segments sit after the Group entries; their order in the class has no
  /// effect on their values.
  /// </summary>
  public const string TenantUpdateName = "UpdateName";
  public const string TenantUpdateDeduplicate = "UpdateDeduplicate";

  public const string Notifications = "api/users/v1/notification";
  /// <summary>
  /// The notification segments begin in lower case, unlike the other segments.
  /// </summary>
  public const string NotificationsUnread = "unRead";
  public const string NotificationsDelete = "delete";
}
