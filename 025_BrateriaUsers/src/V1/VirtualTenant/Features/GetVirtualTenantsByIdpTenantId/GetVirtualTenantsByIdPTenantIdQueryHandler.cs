/*
 * Returns the virtual tenants that the repository finds for one IdP tenant id. Each tenant is
 * mapped to a GetVirtualTenantResponseDto by the injected tenant creator.
 */
#nullable disable
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.VirtualTenant.Dto;
using Brateria.Users.Contracts.V1.VirtualTenant.Query;
using Brateria.Users.DbModel;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.VirtualTenant.Features.GetVirtualTenantsByIdpTenantId;

internal sealed class GetVirtualTenantsByIdPTenantIdQueryHandler : IRequestHandler<GetVirtualTenantsByIdPTenantIdQuery, IEnumerable<GetVirtualTenantResponseDto?>>
{
	private readonly IVirtualTenantRepository _repository;
	private readonly ICreator<Brateria.Users.DbModel.VirtualTenant, GetVirtualTenantResponseDto> _tenantCreator;

	public GetVirtualTenantsByIdPTenantIdQueryHandler(IVirtualTenantRepository repository, ICreator<Brateria.Users.DbModel.VirtualTenant, GetVirtualTenantResponseDto> tenantCreator)
	{
		_repository = repository;
		_tenantCreator = tenantCreator;
	}

	public async Task<IEnumerable<GetVirtualTenantResponseDto?>> Handle(GetVirtualTenantsByIdPTenantIdQuery request, CancellationToken cancellationToken)
	{
		// A null IdP tenant id throws RequiredPropertyIsNullException before the repository is
		// called.
		if (request.IdPTenantId is null)
			throw new RequiredPropertyIsNullException(nameof(request.IdPTenantId));

		// The repository filters by the IdP tenant id, so one IdP tenant can yield several virtual
		// tenants.
		var tenants = await _repository.GetTenantsByIdPTenantIdAsync(request.IdPTenantId.Value);

		// Every tenant goes through the creator's CreateAsync via SelectAsync, and the awaited
		// mapped sequence is returned.
		return await tenants.SelectAsync(_tenantCreator.CreateAsync);
	}
}
