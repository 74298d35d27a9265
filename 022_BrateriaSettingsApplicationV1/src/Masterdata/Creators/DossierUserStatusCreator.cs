/*
 * Maps a DossierUserStatus entity to a GetDossierUserStatusResponseDto. The display type is
 * converted through the injected creator. Through a MediatR request, it also asks how many
 * dossiers use the status key. A status is reported as removable only when it is not a system
 * status and that count is zero.
 */
using MediatR;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Dto;
using Brateria.Settings.Domain.Entities;

namespace Brateria.Settings.Application.V1.Masterdata.Creators;

internal sealed class DossierUserStatusCreator(
    ICreator<DisplayType, Contracts.V1.Masterdata.Enums.DisplayType> displayTypeCreator,
    ISender sender)
    : ICreator<DossierUserStatus, GetDossierUserStatusResponseDto>
{
    public async ValueTask<GetDossierUserStatusResponseDto> CreateAsync(DossierUserStatus source)
    {
        var displayType = await displayTypeCreator.CreateAsync(source.DisplayType);

        // System statuses skip the count request entirely and keep this false.
        var isRemovable = false;
        if (!source.IsSystem)
        {
            // The count is compared with zero: a count of 0 gives true, and a count of 3 gives
            // false.
            isRemovable = await sender.Send(new CountDossiersForUserStatusCommand
            {
                UserStatus = new CountDossiersForUserStatusRequestDto
                {
                    UserStatusKey = source.Key
                }
            }) == 0;
        }

        return new GetDossierUserStatusResponseDto
        {
            Id = source.Id,
            IsSystem = source.IsSystem,
            IsActive = source.IsActive,
            Key = source.Key,
            Value = source.Value,
            DisplayType = displayType,
            WithDate = source.WithDate,
            IsRemovable = isRemovable
        };
    }
}
