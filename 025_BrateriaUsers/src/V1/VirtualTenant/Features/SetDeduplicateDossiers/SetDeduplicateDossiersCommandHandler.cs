/*
 * Sets the Deduplicate flag of one virtual tenant after checking that the request and both ids are
 * present. The tenant is identified by its own id together with its IdP tenant id.
 */
#nullable disable
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Users.Contracts.V1.VirtualTenant.Command;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.VirtualTenant.Features.SetDeduplicateDossiers;

internal sealed class SetDeduplicateDossiersCommandHandler : IRequestHandler<SetDeduplicateDossiersCommand>
{
	private readonly IVirtualTenantRepository _repository;

	public SetDeduplicateDossiersCommandHandler(IVirtualTenantRepository repository)
	{
		_repository = repository;
	}

	public async Task Handle(SetDeduplicateDossiersCommand request, CancellationToken cancellationToken)
	{
		// The checks run in order, so the first missing value names the exception. Deduplicate
		// itself is passed on without a check.
		if (request.VirtualTenant == null)
			throw new RequiredPropertyIsNullException(nameof(request.VirtualTenant));

		if (request.VirtualTenant.VirtualTenantId == null)
			throw new RequiredPropertyIsNullException(nameof(request.VirtualTenant.VirtualTenantId));

		if (request.VirtualTenant.IdpTenantId == null)
			throw new RequiredPropertyIsNullException(nameof(request.VirtualTenant.IdpTenantId));

		// The repository receives the virtual tenant id, the IdP tenant id and the flag, in that
		// order.
		await _repository.SetDeduplicateDossiers(request.VirtualTenant.VirtualTenantId.Value, request.VirtualTenant.IdpTenantId.Value, request.VirtualTenant.Deduplicate);
	}
}
