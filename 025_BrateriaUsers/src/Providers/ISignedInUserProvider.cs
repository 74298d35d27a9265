/*
 * Contract for retrieving the currently signed-in user as a SignedInIdPUser.
 */
using Brateria.Users.Model;

namespace Brateria.Users.Providers;

public interface ISignedInUserProvider
{
    SignedInIdPUser GetSignedInUser();
}
