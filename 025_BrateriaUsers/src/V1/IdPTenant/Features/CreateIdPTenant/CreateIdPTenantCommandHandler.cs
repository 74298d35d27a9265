/*
 * Rejects a command without a payload, maps the request DTO to a DbModel.IdPTenant through the
 * injected creator, passes that entity to the repository and logs the identity provider's tenant
 * id. Nothing is returned, so callers learn of failure only through exceptions.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.IdPTenant.Command;
using Brateria.Users.Contracts.V1.IdPTenant.Dto;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.IdPTenant.Features.CreateIdPTenant;

/// <summary>
/// Stores a new identity-provider tenant; the repository skips a tenant whose TenantId is already
/// stored.
/// </summary>
internal sealed class CreateIdPTenantCommandHandler : IRequestHandler<CreateIdPTenantCommand>
{
    private readonly IIdPTenantRepository _repository;
    /// <summary>
    /// Maps CreateIdPTenantRequestDto to the entity; it throws RequiredPropertyIsNullException
    /// before anything reaches the repository.
    /// </summary>
    private readonly ICreator<CreateIdPTenantRequestDto, DbModel.IdPTenant> _idPTenantCreator;
    private readonly ILogger<CreateIdPTenantCommandHandler> _logger;

    public CreateIdPTenantCommandHandler(IIdPTenantRepository repository, ICreator<CreateIdPTenantRequestDto, DbModel.IdPTenant> idPTenantCreator, ILogger<CreateIdPTenantCommandHandler> logger)
    {
        _repository = repository;
        _idPTenantCreator = idPTenantCreator;
        _logger = logger;
    }

    public async Task Handle(CreateIdPTenantCommand request, CancellationToken cancellationToken)
    {
        // The property is non-nullable but initialized with null!, so a body without it leaves it
        // null at run time; this turns that into a logged warning and an exception.
        if (request.IdPTenant == null)
        {
            _logger.LogWarning("CreateIdPTenantCommand failed: IdPTenant is null.");
            throw new RequiredPropertyIsNullException(nameof(request.IdPTenant));
        }

        // The creator checks the name and the tenant id.
        var idPTenant = await _idPTenantCreator.CreateAsync(request.IdPTenant);
        await _repository.CreateIdpTenant(idPTenant);
        // Written after every repository call, including one where a tenant with the same TenantId
        // was already stored and skipped.
        _logger.LogInformation("IdP tenant with tenant id: {TenantId} created.", idPTenant.TenantId);
    }
}
