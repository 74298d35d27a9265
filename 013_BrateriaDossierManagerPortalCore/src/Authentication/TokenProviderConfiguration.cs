/*
 * Empty base type that constrains TryParseConfiguration's type parameter.
 */
namespace Brateria.DossierManager.Portal.Core.Authentication
{
    public abstract class TokenProviderConfiguration
    {
    }
}
