/*
 * Copies the user's id, external id and tenant id into a response. No work is awaited, so the
 * result is returned already completed.
 */
#region

using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.User.Dto;

#endregion

namespace Brateria.Dossiers.V1.Dossier.Creators;

/// <summary>
/// Maps an assigned user of a dossier to its response.
/// </summary>
[ScopedLifetime]
internal sealed class UserCreator : ICreator<Domain.Entities.User, UserResponseDto>
{
    public ValueTask<UserResponseDto> CreateAsync(Domain.Entities.User source)
    {
        var entity = new UserResponseDto
        {
            Id = source.Id,
            ExternalId = source.ExternalId,
            TenantId = source.TenantId
        };

        // The ValueTask wraps the ready result, so no Task is allocated.
        return new ValueTask<UserResponseDto>(entity);
    }
}
