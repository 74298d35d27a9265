/*
 * Maps a stored Subset entity to the response DTO that the subset queries return, copying id,
 * creation time, name (as SubsetName), status key, comment and tags, and returns the result
 * already completed.
 */
namespace Brateria.Dossiers.V1.Subset.Creators;

using Contracts.V1.Subset.Dto;
using Common.Crosscutting.Attributes.ServiceLifetime;
using Common.Crosscutting.Interfaces;
using Domain.Entities;

[ScopedLifetime]
internal sealed class SubsetCreator : ICreator<Subset, GetSubsetResponseDto>
{
    public ValueTask<GetSubsetResponseDto> CreateAsync(Subset source)
    {
        var dto = new GetSubsetResponseDto()
        {
            Id = source.Id,
            CreatedAt = source.CreatedAt,
            SubsetName = source.Name,
            UserStatusKey = source.UserStatusKey,
            Comment = source.Comment,
            Tags = source.Tags
        };

        return new ValueTask<GetSubsetResponseDto>(dto);
    }
}
