/*
 * Maps a stored VirtualTenant entity to its response DTO field by field, without validation. Name
 * becomes TenantName, and IdPTenantId becomes IdpTenantId.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.VirtualTenant.Dto;

namespace Brateria.Users.V1.VirtualTenant.Creators;

[ScopedLifetime]
internal sealed class VirtualTenantCreator : ICreator<Brateria.Users.DbModel.VirtualTenant, GetVirtualTenantResponseDto>
{
	public ValueTask<GetVirtualTenantResponseDto> CreateAsync(Brateria.Users.DbModel.VirtualTenant source)
	{
		return ValueTask.FromResult(new GetVirtualTenantResponseDto()
		{
			Id = source.Id,
			IdpTenantId = source.IdPTenantId,
			TenantName = source.Name,
			Deduplicate = source.Deduplicate,
		});
	}
}
