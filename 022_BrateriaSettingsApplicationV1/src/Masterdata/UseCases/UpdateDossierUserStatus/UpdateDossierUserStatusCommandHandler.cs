/*
 * Loads a dossier status by Id, maps the contract display type, and applies the change through the
 * entity's Update before the repository saves it.
 */
using MediatR;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Command;
using Brateria.Settings.Domain.Abstractions.Repositories;
using Brateria.Settings.Domain.Entities;

namespace Brateria.Settings.Application.V1.Masterdata.UseCases.UpdateDossierUserStatus;

/// <summary>
/// Changes a dossier status through DossierUserStatus.Update, which refuses system statuses,
/// turning WithDate off and values outside 2 to 40 characters.
/// </summary>
internal sealed class UpdateDossierUserStatusCommandHandler(
    IMasterdataRepository masterdataRepository,
    ICreator<Contracts.V1.Masterdata.Enums.DisplayType, DisplayType> displayTypeCreator)
    : IRequestHandler<UpdateDossierUserStatusCommand>
{
    public async Task Handle(UpdateDossierUserStatusCommand request, CancellationToken cancellationToken)
    {
        // An unknown Id throws KeyNotFoundException with the Id in its message, and nothing is
        // changed.
        var dossierUserStatus = await masterdataRepository.GetDossierUserStatusByIdAsync(request.Id)
                                ?? throw new KeyNotFoundException($"Dossier user status with ID {request.Id} not found.");

        // The display type is mapped before Update, so an undefined value throws
        // NotSupportedException while the entity is still unchanged.
        var displayType = await displayTypeCreator.CreateAsync(request.DisplayType);

        dossierUserStatus.Update(request.Value, request.IsActive, request.WithDate, displayType);

        // The entity changed by Update is passed to the repository to be stored.
        await masterdataRepository.UpdateDossierUserStatus(dossierUserStatus);
    }
}
