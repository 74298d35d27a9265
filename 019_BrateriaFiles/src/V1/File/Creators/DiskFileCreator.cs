/*
 * Maps a disk-stored file entity to a file response whose content is an open read stream on the
 * file at FullName. The result is returned as an already completed ValueTask.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.DbModel;

namespace Brateria.Files.V1.File.Creators;

[ScopedLifetime]
internal sealed class DiskFileCreator : ICreator<DiskFile, GetFileResponseDto>
{
    public ValueTask<GetFileResponseDto> CreateAsync(DiskFile source)
    {
        return ValueTask.FromResult(new GetFileResponseDto
        {
            DossierId = source.DossierId,
            ContentType = source.ContentType,
            Extension = source.Extension,
            FileExternalId = source.FileExternalId,
            FileContent = System.IO.File.Open(source.FullName, FileMode.Open, FileAccess.Read, FileShare.Read)
        });
    }
}
