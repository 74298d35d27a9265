/*
 * Gathers string constants, each equal to its own member name, so code that writes or reads these
 * claim keys shares one spelling instead of repeating literals.
 */
namespace Brateria.DossierManager.Portal.Core.Constants;

public class CustomClaimConstants
{
    public const string UserUniqueIdentifier = "UserUniqueIdentifier";
    public const string UserExternalId = "UserExternalId";
    public const string IdentityProviderTenantId = "IdentityProviderTenantId";
    public const string VirtualTenantId = "VirtualTenantId";
    public const string UserName = "UserName";
    public const string Groups = "Groups";
}
