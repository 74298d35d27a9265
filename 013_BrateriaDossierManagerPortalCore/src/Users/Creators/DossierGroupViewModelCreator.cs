/*
 * Maps a group response DTO to a group view model, copying only its Id into GroupId and its
 * ExternalId into ExternalGroupId.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using Brateria.Dossiers.Contracts.V1.Group.Dto;

namespace Brateria.DossierManager.Portal.Core.Users.Creators;

[ScopedLifetime]
public class DossierGroupViewModelCreator : ICreator<GetGroupResponseDto, DossierGroupViewModel>
{
    /// <inheritdoc />
    public ValueTask<DossierGroupViewModel> CreateAsync(GetGroupResponseDto source)
    {
        // The result is already complete, so ValueTask.FromResult avoids allocating a Task.
        return ValueTask.FromResult(new DossierGroupViewModel
        {
            GroupId = source.Id,
            ExternalGroupId = source.ExternalId
        }
        );
    }
}
