/*
 * Maps a database-stored file entity to a file response, exposing its stored bytes as a readable
 * in-memory stream. The result is returned as an already completed ValueTask.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.DbModel;

namespace Brateria.Files.V1.File.Creators;

[ScopedLifetime]
internal sealed class DatabaseFileCreator : ICreator<DatabaseFile, GetFileResponseDto>
{
    public ValueTask<GetFileResponseDto> CreateAsync(DatabaseFile source)
    {
        return ValueTask.FromResult(new GetFileResponseDto
        {
            DossierId = source.DossierId,
            ContentType = source.ContentType,
            Extension = source.Extension,
            FileExternalId = source.FileExternalId,
            FileContent = new MemoryStream(source.FileContent)
        });
    }
}
