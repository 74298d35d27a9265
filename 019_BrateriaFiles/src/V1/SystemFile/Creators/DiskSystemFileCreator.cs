/*
 * Maps a stored DiskSystemFile entity to a response DTO and opens its file on disk as a read-only
 * stream, which the receiver must dispose.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Files.Contracts.V1.SystemFile.Dto;

namespace Brateria.Files.V1.SystemFile.Creators;

[ScopedLifetime]
public class DiskSystemFileCreator : ICreator<DbModel.DiskSystemFile, GetSystemFileResponseDto>
{
    /// <inheritdoc />
    public ValueTask<GetSystemFileResponseDto> CreateAsync(DbModel.DiskSystemFile source)
    {
        // The file is opened when the DTO is built, so a missing file throws here rather than when
        // the content is read. FileShare.Read allows concurrent readers.
        return ValueTask.FromResult(new GetSystemFileResponseDto
        {
            Id = source.Id,
            ContentType = source.ContentType,
            Extension = source.Extension,
            FileContent = System.IO.File.Open(source.FullName, FileMode.Open, FileAccess.Read, FileShare.Read)
        });
    }
}
