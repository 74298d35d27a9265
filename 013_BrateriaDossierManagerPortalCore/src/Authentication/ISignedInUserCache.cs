/*
 * Stores a signed-in user's account view model and returns it, either for the current context or
 * for a given claims principal.
 */
using System.Security.Claims;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Authentication;

public interface ISignedInUserCache
{
    UserLoginAccountViewModel GetSignedInUser();
    UserLoginAccountViewModel GetSignedInUser(ClaimsPrincipal principal);

    void AddSignedInUser(UserLoginAccountViewModel signedInUser);
}
