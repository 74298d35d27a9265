/*
 * Declares a settings contract whose GetConfiguration returns a configuration of type T.
 */
namespace Brateria.Core.Settings;

public interface IAuthenticationSettings<T>
{
  T GetConfiguration();
}
