/*
 * Generic accessor that returns an authentication configuration object of type T.
 */
namespace Brateria.DossierManager.Portal.Core.Authentication;

public interface IAuthenticationSettings<T>
{
    T GetConfiguration();
}
