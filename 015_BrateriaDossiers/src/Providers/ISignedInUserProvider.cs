/*
 * Supplies the signed-in User through a ValueTask, which may complete synchronously.
 */
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Providers;

public interface ISignedInUserProvider
{
    public ValueTask<User> GetAsync();
}
