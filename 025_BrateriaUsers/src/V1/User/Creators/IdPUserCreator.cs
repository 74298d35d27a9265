using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.DbModel;

namespace Brateria.Users.V1.User.Creators;

/// <summary>
/// Creator class used for creating model classes used to communicate with the data layer.
/// This class is used to create a <see cref="IdPUserResponseDto"/> from a <see cref="DbModel.IdPUser"/>.
/// </summary>
[ScopedLifetime]
internal sealed class IdPUserCreator : ICreator<IdPUser, IdPUserResponseDto>
{
    /// <inheritdoc />
    public ValueTask<IdPUserResponseDto> CreateAsync(IdPUser source)
    {
        // ExternalUserId is the login account's own id.
        return new ValueTask<IdPUserResponseDto>(new IdPUserResponseDto
        {
            ExternalUserId = source.Id,
            IdpTenantId = source.IdPTenantId,
            UserName = source.UserName
        });
    }
}
