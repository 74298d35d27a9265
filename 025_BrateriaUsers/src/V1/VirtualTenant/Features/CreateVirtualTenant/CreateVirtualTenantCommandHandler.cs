/*
 * Creates a virtual tenant under an existing IdP tenant. It checks the request, confirms through
 * its repository that the IdP tenant exists, maps the DTO with the injected creator, stores the
 * entity, and returns the new tenant id. The tenant name is checked only inside the creator, which
 * runs after the IdP tenant lookup.
 */
#nullable disable
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.VirtualTenant.Command;
using Brateria.Users.Contracts.V1.VirtualTenant.Dto;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.VirtualTenant.Features.CreateVirtualTenant;

internal sealed class CreateVirtualTenantCommandHandler : IRequestHandler<CreateVirtualTenantCommand, CreateVirtualTenantResponseDto>
{
	
	private readonly IVirtualTenantRepository _virtualTenantRepository;
	private readonly IIdPTenantRepository _idPTenantRepository;
	private readonly ICreator<CreateVirtualTenantRequestDto, Brateria.Users.DbModel.VirtualTenant> _tenantCreator;
	private readonly ILogger<CreateVirtualTenantCommandHandler> _logger;


	public CreateVirtualTenantCommandHandler(IVirtualTenantRepository virtualTenantRepository, 
		ICreator<CreateVirtualTenantRequestDto, 
			Brateria.Users.DbModel.VirtualTenant> tenantCreator, 
		ILogger<CreateVirtualTenantCommandHandler> logger,
		IIdPTenantRepository idPTenantRepository)
	{
		_virtualTenantRepository = virtualTenantRepository;
		_tenantCreator = tenantCreator;
		_logger = logger;
		_idPTenantRepository = idPTenantRepository;
	}

	public async Task<CreateVirtualTenantResponseDto> Handle(CreateVirtualTenantCommand request, CancellationToken cancellationToken)
	{
		// A null tenant, a null IdP tenant id and an unknown IdP tenant all throw
		// RequiredPropertyIsNullException. Only the first and last are also logged.
		if (request.Tenant == null)
		{
			_logger.LogWarning("CreateVirtualTenantCommand failed: Tenant is null.");
			throw new RequiredPropertyIsNullException(nameof(request.Tenant));
		}

		if (request.Tenant.IdPTenantId is null)
			throw new RequiredPropertyIsNullException(nameof(request.Tenant.IdPTenantId));

		var idpTenant = await _idPTenantRepository.GetIdPTenantByIdAsync(request.Tenant.IdPTenantId.Value);

		if (idpTenant == null)
		{
			_logger.LogWarning("CreateVirtualTenantCommand failed: idpTenant does not exist with id: {IdPTenantId}.", request.Tenant.IdPTenantId);
			// An unknown IdP tenant is reported with the same exception type as a missing field,
			// named idpTenant.
			throw new RequiredPropertyIsNullException(nameof(idpTenant));
		}

		// The creator throws if the IdP tenant id or the name is null, so a nameless request fails
		// here before anything is stored.
		var dbVirtualTenant = await _tenantCreator.CreateAsync(request.Tenant);
		// The id returned by CreateTenantAsync becomes TenantId in the response.
		var tenantId = await _virtualTenantRepository.CreateTenantAsync(dbVirtualTenant);
		_logger.LogInformation("Virtual tenant: {TenantId} created successfully.",tenantId);

		return new CreateVirtualTenantResponseDto
		{
			TenantId = tenantId
		};
	}
}
