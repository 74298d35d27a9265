/*
 * Maps a group response from the users contract onto the portal's GroupViewModel, copying each
 * field one to one without any checks.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using Brateria.Users.Contracts.V1.Group.Dto;

namespace Brateria.DossierManager.Portal.Core.Users.Creators;

[ScopedLifetime]
public class GroupViewModelCreator : ICreator<GetGroupResponseDto, GroupViewModel>
{
    public ValueTask<GroupViewModel> CreateAsync(GetGroupResponseDto source)
    {
        // Nothing is awaited, so the model is wrapped in an already completed ValueTask. Three
        // fields are renamed: Name becomes GroupName, IdpTenantId becomes ExternalTenantId and
        // ExternalId becomes ExternalGroupId.
        return new ValueTask<GroupViewModel>(new GroupViewModel
        {
            GroupName = source.Name,
            IsTenantAdministrator = source.IsTenantAdministrator,
            IsTenantCoordinator = source.IsTenantCoordinator,
            IsTenantHandler = source.IsTenantHandler,
            IsReadOnly = source.IsReadOnly,
            ExternalTenantId = source.IdpTenantId,
            ExternalGroupId = source.ExternalId,
            GroupId = source.GroupId
        });
    }
}
