/*
 * Creates a dossier status for the request's virtual tenant. The tenant is found by external id
 * and the contract display type is mapped through the injected ICreator. DossierUserStatus.Create
 * then builds the entity, which the repository adds.
 */
using MediatR;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Command;
using Brateria.Settings.Domain.Abstractions.Repositories;
using Brateria.Settings.Domain.Entities;

namespace Brateria.Settings.Application.V1.Masterdata.UseCases.CreateDossierUserStatus;

/// <summary>
/// Adds a tenant-defined dossier status; DossierUserStatus.Create rejects a value outside 2 to 40
/// characters.
/// </summary>
internal sealed class CreateDossierUserStatusCommandHandler(
    IMasterdataRepository masterdataRepository,
    ITenantRepository tenantRepository,
    ICreator<Contracts.V1.Masterdata.Enums.DisplayType, DisplayType> displayTypeCreator)
    : IRequestHandler<CreateDossierUserStatusCommand>
{
    public async Task Handle(CreateDossierUserStatusCommand request, CancellationToken cancellationToken)
    {
        // The request carries the tenant's external id, while the entity stores the tenant's
        // internal Id.
        var tenant = await tenantRepository.FindByExternalIdAsync(request.VirtualTenantId, cancellationToken);
        // An undefined display type throws NotSupportedException here, before any entity is built.
        var displayType = await displayTypeCreator.CreateAsync(request.DisplayType);

        var dossierUserStatus = DossierUserStatus.Create(
            tenant!.Id,
            request.Value,
            request.IsActive,
            request.WithDate,
            displayType);

        await masterdataRepository.AddDossierUserStatus(dossierUserStatus);
    }
}
