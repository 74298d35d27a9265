/*
 * Token providers numbered 1 and 2, so no member has value 0.
 */
namespace Brateria.DossierManager.Portal.Core.Enums;

public enum TokenProvider
{
    EntraId = 1,
    Internal = 2
}
