/*
 * Creates system files from commands and returns them as DTOs for queries, mirroring the regular
 * file storage service.
 */
using Brateria.Files.Contracts.V1.SystemFile.Command;
using Brateria.Files.Contracts.V1.SystemFile.Dto;
using Brateria.Files.Contracts.V1.SystemFile.Query;

namespace Brateria.Files.Services;

public interface ISystemFileStorageService
{
    Task CreateSystemFileAsync(CreateSystemFileCommand command);
    Task<GetSystemFileResponseDto> GetFileAsync(GetSystemFileQuery query);
}
