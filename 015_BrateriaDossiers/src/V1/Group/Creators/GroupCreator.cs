/*
 * Maps a group entity to its response DTO by copying its internal id and external id; no other
 * group data reaches the response.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Group.Dto;

namespace Brateria.Dossiers.V1.Group.Creators;

[ScopedLifetime]
internal sealed class GroupCreator : ICreator<Domain.Entities.Group, GetGroupResponseDto>
{
    public ValueTask<GetGroupResponseDto> CreateAsync(Domain.Entities.Group source)
        => ValueTask.FromResult(new GetGroupResponseDto()
        {
            ExternalId = source.ExternalId,
            Id = source.Id
        });
}
