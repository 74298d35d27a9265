/*
 * Loads one virtual tenant by id and maps it to a GetVirtualTenantResponseDto. It returns null
 * instead of throwing when no tenant matches.
 */
#nullable disable
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.VirtualTenant.Dto;
using Brateria.Users.Contracts.V1.VirtualTenant.Query;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.VirtualTenant.Features.GetVirtualTenantById;

internal sealed class GetVirtualTenantByIdQueryHandler : IRequestHandler<GetVirtualTenantByIdQuery, GetVirtualTenantResponseDto>
{
	private readonly IVirtualTenantRepository _repository;
	private readonly ICreator<Brateria.Users.DbModel.VirtualTenant, GetVirtualTenantResponseDto> _tenantCreator;

	public GetVirtualTenantByIdQueryHandler(IVirtualTenantRepository repository, ICreator<Brateria.Users.DbModel.VirtualTenant, GetVirtualTenantResponseDto> tenantCreator)
	{
		_repository = repository;
		_tenantCreator = tenantCreator;
	}

	public async Task<GetVirtualTenantResponseDto?> Handle(GetVirtualTenantByIdQuery request, CancellationToken cancellationToken)
	{
		// Only a null id throws, and a non-null id that matches no tenant yields null.
		if (request.TenantId is null)
			throw new RequiredPropertyIsNullException(nameof(request.TenantId));

		var tenant = await _repository.GetTenantByIdAsync(request.TenantId.Value);

		// The creator runs only for a found tenant, because its mapping reads the entity's fields
		// directly.
		if (tenant != null)
			return await _tenantCreator.CreateAsync(tenant);
		return null;
	}
}
