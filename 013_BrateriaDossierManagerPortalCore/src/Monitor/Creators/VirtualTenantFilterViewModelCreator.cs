/*
 * Copies a source record's Id and Name into a new view model and hands it back as an
 * already-completed ValueTask.
 */
using System.Threading.Tasks;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Monitor.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Monitor.Creators;

[ScopedLifetime]
internal sealed class VirtualTenantFilterViewModelCreator : ICreator<VirtualTenantFilterViewModelCreatorSource, VirtualTenantFilterViewModel>
{
	public ValueTask<VirtualTenantFilterViewModel> CreateAsync(VirtualTenantFilterViewModelCreatorSource source)
	{
		// No asynchronous work happens, so FromResult returns synchronously; a null source throws
		// NullReferenceException when the properties are read.
		return ValueTask.FromResult<VirtualTenantFilterViewModel>(new()
		{
			Id = source.Id,
			Name = source.Name
		});
	}
}
