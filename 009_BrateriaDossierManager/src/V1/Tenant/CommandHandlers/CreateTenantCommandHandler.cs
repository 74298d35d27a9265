/*
 * Creates a tenant in three services through MediatR. It first creates a virtual tenant in Users,
 * then a tenant in Files and then one in Settings, and the last two are keyed by the id that Users
 * returns. Each send is awaited before the next one starts. An exception from any send ends the
 * handler at that point, so the services after it are not called.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.DossierManager.Contracts.V1.Tenant.Command;
using Brateria.DossierManager.Contracts.V1.Tenant.Dto;
using UsersTenantCommand = Brateria.Users.Contracts.V1.VirtualTenant.Command;
using UsersTenantDto = Brateria.Users.Contracts.V1.VirtualTenant.Dto;
using FilesTenantCommand = Brateria.Files.Contracts.V1.Tenant.Command;
using FilesTenantDto = Brateria.Files.Contracts.V1.Tenant.Dto;
using SettingsTenantCommand = Brateria.Settings.Contracts.V1.Tenant.Command;
using SettingsTenantDto = Brateria.Settings.Contracts.V1.Tenant.Dto;

namespace Brateria.DossierManager.V1.Tenant.CommandHandlers;

internal sealed class CreateTenantCommandHandler(
    ISender sender,
    ILogger<CreateTenantCommandHandler> logger)
    : IRequestHandler<CreateTenantCommand, CreateTenantResponseDto>
{
    public async Task<CreateTenantResponseDto> Handle(CreateTenantCommand request, CancellationToken cancellationToken)
    {
        // Tenant is the only input read below, and a null value stops the handler before any
        // service is called.
        if (request.Tenant == null) throw new RequiredPropertyIsNullException(nameof(request.Tenant));

        // The virtual tenant is created in Users first; its id is the external id the Files and
        // Settings tenants are created under.
        var createTenantInUsersCommand = new UsersTenantCommand.CreateVirtualTenantCommand
        {
            Tenant = new UsersTenantDto.CreateVirtualTenantRequestDto
            {
                IdPTenantId = request.Tenant.IdPTenantId,
                TenantName = request.Tenant.TenantName,
            }
        };
        var createTenantInUsersResult = await sender.Send(createTenantInUsersCommand, cancellationToken);

        // Files and Settings receive only the external tenant id, while the tenant name and IdP
        // tenant id stay in Users.
        await sender.Send(new FilesTenantCommand.CreateTenantCommand
        {
            Tenant = new FilesTenantDto.CreateTenantRequestDto { ExternalTenantId = createTenantInUsersResult.TenantId }
        }, cancellationToken);

        // Settings is called only after Files has answered.
        await sender.Send(new SettingsTenantCommand.CreateTenantCommand
        {
            Tenant = new SettingsTenantDto.CreateTenantRequestDto { ExternalTenantId = createTenantInUsersResult.TenantId }
        }, cancellationToken);

        // This is logged only when all three sends have returned.
        logger.LogInformation("Tenant {ExternalTenantId} created in Users, Files and Settings.", createTenantInUsersResult.TenantId);

        // The caller gets back the Users tenant id, the single id that all three services were
        // given.
        return new CreateTenantResponseDto
        {
            ExternalTenantId = createTenantInUsersResult.TenantId,
        };
    }
}
