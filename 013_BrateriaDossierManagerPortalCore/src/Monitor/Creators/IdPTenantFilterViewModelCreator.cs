/*
 * Maps an IdP tenant source to its filter view model by copying Id and Name, and finishes
 * synchronously.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Monitor.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Monitor.Creators;

[ScopedLifetime]
internal sealed class IdPTenantFilterViewModelCreator : ICreator<IdPTenantFilterViewModelCreatorSource, IdPTenantFilterViewModel>
{
    public ValueTask<IdPTenantFilterViewModel> CreateAsync(IdPTenantFilterViewModelCreatorSource source)
    {
        // The result is wrapped in a completed ValueTask only to fit the async ICreator contract;
        // nothing is awaited.
        return ValueTask.FromResult(new IdPTenantFilterViewModel
        {
            Id = source.Id,
            Name = source.Name
        });
    }
}
