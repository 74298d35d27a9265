/*
 * Declares one asynchronous method that yields a domain User entity.
 */
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.DossierManager.Api.Providers;

public interface ISignedInUserProvider
{
    ValueTask<User> GetAsync();
};
