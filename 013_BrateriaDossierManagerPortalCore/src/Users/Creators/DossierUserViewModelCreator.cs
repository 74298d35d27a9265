/*
 * Maps a dossier user response DTO to a user view model by copying its ExternalId, Id and
 * TenantId, with no other fields or lookups.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using Brateria.Dossiers.Contracts.V1.User.Dto;

namespace Brateria.DossierManager.Portal.Core.Users.Creators;

[ScopedLifetime]
public class DossierUserViewModelCreator : ICreator<UserResponseDto, DossierUserViewModel>
{
    /// <inheritdoc />
    public ValueTask<DossierUserViewModel> CreateAsync(UserResponseDto source)
    {
        // The value is already complete, so a caller awaiting it never suspends.
        return ValueTask.FromResult(new DossierUserViewModel
        {
            ExternalId = source.ExternalId,
            Id = source.Id,
            TenantId = source.TenantId
        });
    }
}
