/*
 * Maps a create-request DTO to a new VirtualTenant entity. Both the IdP tenant id and the name are
 * required, and the result completes synchronously through ValueTask.FromResult.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.VirtualTenant.Dto;
using Brateria.Users.DbModel;

namespace Brateria.Users.V1.VirtualTenant.Creators;

[ScopedLifetime]
internal sealed class CreateVirtualTenantCreator : ICreator<CreateVirtualTenantRequestDto, Brateria.Users.DbModel.VirtualTenant>
{
	public ValueTask<Brateria.Users.DbModel.VirtualTenant> CreateAsync(CreateVirtualTenantRequestDto source)
	{
		if (source.IdPTenantId is null)
			throw new RequiredPropertyIsNullException(nameof(source.IdPTenantId));
			
		if (source.TenantName is null)
			throw new RequiredPropertyIsNullException(nameof(source.TenantName));

		// Every new virtual tenant starts with Deduplicate set to true, and Id is not set here.
		return ValueTask.FromResult(new Brateria.Users.DbModel.VirtualTenant()
		{
			IdPTenantId = source.IdPTenantId.Value,
			Name = source.TenantName,
			Deduplicate = true
		});
	}
}
