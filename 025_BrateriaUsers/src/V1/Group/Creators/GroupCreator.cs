using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.Group.Dto;

namespace Brateria.Users.V1.Group.Creators;

/// <summary>
/// Creator class used for creating model classes used to communicate with the data layer.
/// This class is used to create a <see cref="GetGroupResponseDto"/> from a <see cref="DbModel.Group"/>.
/// </summary>
[ScopedLifetime]
internal sealed class GroupCreator : ICreator<DbModel.Group, GetGroupResponseDto>
{
    /// <inheritdoc />
    public ValueTask<GetGroupResponseDto> CreateAsync(DbModel.Group source)
    {
        // GroupId is the group's own key; ExternalId is the identity provider's group id.
        return ValueTask.FromResult(new GetGroupResponseDto
        {
            GroupId = source.Id,
            Name = source.Name,
            ExternalId = source.ExternalId,
            IdpTenantId = source.IdpTenantId,
            IsTenantAdministrator = source.IsTenantAdministrator,
            IsTenantCoordinator = source.IsTenantCoordinator,
            IsTenantHandler = source.IsTenantHandler,
            IsReadOnly = source.IsReadOnly
        });
    }
}
