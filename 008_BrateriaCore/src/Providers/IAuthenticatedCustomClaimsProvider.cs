/*
 * Declares a provider whose single method returns a UserCustomClaims value.
 */
namespace Brateria.Core.Providers;

using Models;

public interface IAuthenticatedCustomClaimsProvider
{
  UserCustomClaims GetUserClaims();
}
