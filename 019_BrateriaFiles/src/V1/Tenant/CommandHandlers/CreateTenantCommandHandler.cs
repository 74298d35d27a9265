using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Files.Contracts.V1.Tenant.Command;
using Brateria.Files.Contracts.V1.Tenant.Dto;
using Brateria.Files.DbModel;
using Brateria.Files.Repository;

namespace Brateria.Files.V1.Tenant.CommandHandlers;

/// <summary>
/// Command handler for creating a new tenant.
/// </summary>
internal sealed class CreateTenantCommandHandler : IRequestHandler<CreateTenantCommand, CreateTenantResponseDto>
{
    private readonly ITenantRepository _repository;
    private readonly ICreator<CreateTenantRequestDto, DbModel.Tenant> _tenantCreator;
    private readonly ILogger<CreateTenantCommandHandler> _logger;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="repository">Repository for tenants.</param>
    /// <param name="tenantCreator">Creator for tenants.</param>
    /// <param name="logger">Logger for this class.</param>
    public CreateTenantCommandHandler(ITenantRepository repository,
                                      ICreator<CreateTenantRequestDto, DbModel.Tenant> tenantCreator,
                                      ILogger<CreateTenantCommandHandler> logger)
    {
        _repository = repository;
        _tenantCreator = tenantCreator;
        _logger = logger;
    }


    //
    // INTERFACE IMPLEMENTATIONS
    //

    /// <summary>
    /// Creates a new tenant.
    /// </summary>
    /// <param name="request">Tenant to create.</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Tenant that has been created.</returns>
    public async Task<CreateTenantResponseDto> Handle(CreateTenantCommand request, CancellationToken cancellationToken)
    {
        // The null check runs before the creator, which throws in turn when ExternalTenantId is
        // missing.
        if (request.Tenant is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Tenant));
        }

        DbModel.Tenant entity = await _tenantCreator.CreateAsync(request.Tenant);

        // No lookup for an existing tenant happens first, so every call attempts an insert. The
        // returned id is the one the repository reports.
        var tenantId = await _repository.CreateTenantAsync(entity);

        // The IsEnabled guard skips formatting the log call when information logging is off.
        if (_logger.IsEnabled(LogLevel.Information))
        {
            _logger.LogInformation("Tenant created with id: {TenantId}", tenantId);
        }

        return new CreateTenantResponseDto
        {
            TenantId = tenantId
        };
    }
}
