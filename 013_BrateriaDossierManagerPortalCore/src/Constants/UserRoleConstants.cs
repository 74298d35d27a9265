namespace Brateria.DossierManager.Portal.Core.Constants;

/// <summary>
/// Role names for document actions checked on the signed-in user; these strings have to match the
/// values given out as roles.
/// </summary>
public class UserRoleConstants
{
    public const string HardDeleteDocuments = "HardDeleteDocuments";
}
