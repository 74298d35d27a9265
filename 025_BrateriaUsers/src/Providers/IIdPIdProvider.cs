/*
 * Contract for asynchronously obtaining an IdP identifier as a string.
 */
using System.Threading.Tasks;

namespace Brateria.Users.Providers;

internal interface IIdPIdProvider
{
    Task<string> GetId();
}
