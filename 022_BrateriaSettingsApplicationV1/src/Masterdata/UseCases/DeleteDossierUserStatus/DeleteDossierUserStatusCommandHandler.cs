/*
 * Handles deletion of a dossier user status. It checks that the request carries a status, loads it
 * by id, then asks through MediatR how many dossiers use its key. It deletes only when none do. A
 * missing input, an unknown id or a status still in use each ends in an exception before anything
 * is deleted.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Exceptions;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Command;
using Brateria.Settings.Contracts.V1.Masterdata.Dto;
using Brateria.Settings.Domain.Abstractions.Repositories;
using Brateria.Settings.Domain.Entities;

namespace Brateria.Settings.Application.V1.Masterdata.UseCases.DeleteDossierUserStatus;

internal sealed class DeleteDossierUserStatusCommandHandler(
    IMasterdataRepository masterdataRepository,
    ISender sender)
    : IRequestHandler<DeleteDossierUserStatusCommand, DeleteDossierUserStatusResponseDto>
{

    public async Task<DeleteDossierUserStatusResponseDto> Handle(
        DeleteDossierUserStatusCommand request,
        CancellationToken cancellationToken)
    {
        if (request.UserStatus == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.UserStatus));
        }

        var userStatus = await masterdataRepository.GetDossierUserStatusByIdAsync(request.UserStatus.Id) ??
                         throw new KeyNotFoundException(
                             $"Dossier user status with ID {request.UserStatus.Id} not found.");

        // The count is matched on the loaded entity's key rather than on the request id, so the
        // status must be loaded first.
        var countDossierUserStatus = await sender.Send(new CountDossiersForUserStatusCommand
        {
            UserStatus = new CountDossiersForUserStatusRequestDto
            {
                UserStatusKey = userStatus.Key
            }
        }, cancellationToken);

        if (countDossierUserStatus > 0)
        {
            // Any count above zero, even a single dossier, blocks deletion, and the exception
            // carries the status's value text.
            throw new ConflictException(userStatus.Value);
        }

        await masterdataRepository.DeleteUserStatus(userStatus.Id);

        return new DeleteDossierUserStatusResponseDto();
    }
}
