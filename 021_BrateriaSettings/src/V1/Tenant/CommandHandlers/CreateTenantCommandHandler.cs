/*
 * Handles the create-tenant command. It checks the payload, has the injected creator turn the
 * request DTO into a tenant entity, stores that entity through the repository, and answers with
 * the id the repository returns. The creator must run first because the repository takes the built
 * entity, not the DTO.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Settings.Contracts.V1.Tenant.Command;
using Brateria.Settings.Contracts.V1.Tenant.Dto;
using Brateria.Settings.Domain.Abstractions.Repositories;
using Entities = Brateria.Settings.Domain.Entities;

namespace Brateria.Settings.V1.Tenant.CommandHandlers;

internal sealed class CreateTenantCommandHandler(
    ITenantRepository repository,
    ICreator<CreateTenantRequestDto, Entities.Tenant> tenantCreator,
    ILogger<CreateTenantCommandHandler> logger)
    : IRequestHandler<CreateTenantCommand, CreateTenantResponseDto>
{
    public async Task<CreateTenantResponseDto> Handle(CreateTenantCommand request, CancellationToken cancellationToken)
    {
        // A missing Tenant payload throws before the creator or repository runs, so nothing is
        // stored.
        if (request.Tenant is null)
            throw new RequiredPropertyIsNullException(nameof(request.Tenant));

        var tenant = await tenantCreator.CreateAsync(request.Tenant);
        var tenantId = await repository.CreateTenantAsync(tenant);

        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("Tenant created with id: {TenantId}", tenantId);
        }

        return new CreateTenantResponseDto
        {
            TenantId = tenantId
        };
    }
}
