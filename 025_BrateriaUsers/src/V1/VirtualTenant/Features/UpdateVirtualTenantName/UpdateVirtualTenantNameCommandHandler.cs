/*
 * Renames a virtual tenant. It checks the request, the new name and both ids, then reads the
 * current tenant to capture its old name. It then writes the new name through the repository and
 * logs the old and new names.
 */
#nullable disable
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Users.Contracts.V1.VirtualTenant.Command;
using Brateria.Users.Contracts.V1.VirtualTenant.Dto;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.VirtualTenant.Features.UpdateVirtualTenantName;

internal sealed class UpdateVirtualTenantNameCommandHandler : IRequestHandler<UpdateVirtualTenantNameCommand, UpdateVirtualTenantNameResponseDto>
{
	private readonly IVirtualTenantRepository _repository;
	private readonly ILogger<UpdateVirtualTenantNameCommandHandler> _logger;

	public UpdateVirtualTenantNameCommandHandler(IVirtualTenantRepository repository, ILogger<UpdateVirtualTenantNameCommandHandler> logger)
	{
		_repository = repository;
		_logger = logger;
	}

	public async Task<UpdateVirtualTenantNameResponseDto> Handle(UpdateVirtualTenantNameCommand request, CancellationToken cancellationToken)
	{
		if (request.VirtualTenant == null)
			throw new RequiredPropertyIsNullException(nameof(request.VirtualTenant));

		// The name is checked only for null, so an empty string is passed to the repository
		// unchanged.
		if (request.VirtualTenant.Name == null)
			throw new RequiredPropertyIsNullException(nameof(request.VirtualTenant.Name));

		if (request.VirtualTenant.VirtualTenantId == null)
			throw new RequiredPropertyIsNullException(nameof(request.VirtualTenant.VirtualTenantId));
			
		if (request.VirtualTenant.IdpTenantId == null)
			throw new RequiredPropertyIsNullException(nameof(request.VirtualTenant.IdpTenantId));


		// The current tenant is read before the update so that the log can show the previous name.
		// If no tenant is found, the update still runs and the log shows null for Id and OldName.
		var oldTenant = await _repository.GetTenantByIdAsync(request.VirtualTenant.VirtualTenantId.Value);
		var oldTenantName = oldTenant?.Name;

		// The update is keyed by both the virtual tenant id and the IdP tenant id.
		await _repository.UpdateVirtualTenantName(request.VirtualTenant.VirtualTenantId.Value, request.VirtualTenant.IdpTenantId.Value, request.VirtualTenant.Name);

		_logger.LogInformation("Name of virtualTenant with Id {Id} updated from {OldName} to {NewName}", oldTenant?.Id, oldTenantName, request.VirtualTenant.Name);
		// An empty response DTO is returned once the update call completes.
		return new UpdateVirtualTenantNameResponseDto();
	}
}
