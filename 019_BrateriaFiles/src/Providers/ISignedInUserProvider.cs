/*
 * Supplies the currently signed-in user as a database User entity.
 */
using System.Threading.Tasks;
using Brateria.Files.DbModel;

namespace Brateria.Files.Providers;

public interface ISignedInUserProvider
{
    ValueTask<User> GetAsync();
}
