using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.DossierManager.Api.Providers;

/// <summary>
/// The API's view of the signed-in dossier user: the one the Dossiers module resolves from the
/// request's claims.
/// </summary>
[ScopedLifetime]
internal sealed class SignedInUserProvider(Brateria.Dossiers.Providers.ISignedInUserProvider dossiersSignedInUserProvider) : ISignedInUserProvider
{
    public ValueTask<User> GetAsync() => dossiersSignedInUserProvider.GetAsync();
}
