/*
 * File storage operations that take contract commands and queries and return contract DTOs. Files
 * are created or updated with or without authorization, and can be read, resolved to a path or
 * grouped into export batches.
 */
namespace Brateria.Files.Services;

using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.Contracts.V1.File.Query;
using DbModel;

public interface IFileStorageService
{
    Task CreateOrUpdateFileAsync(CreateOrUpdateFileCommand command);
    Task CreateOrUpdateFileUnauthorizedAsync(CreateOrUpdateFileUnauthorizedCommand command);
    Task<GetFileResponseDto> GetFileAsync(GetFileByExternalIdQuery query);
    /// <summary>
    /// The shouldExtract flag is optional and defaults to false.
    /// </summary>
    Task<string> GetFilePathAsync(Guid fileId, bool shouldExtract = false);
    Task<CreateExportBatchResponseDto> CreateExportBatchAsync(CreateExportBatchCommand command);
    /// <summary>
    /// The command type picks between export and JSON batch creation.
    /// </summary>
    Task<CreateJsonBatchResponseDto> CreateExportBatchAsync(CreateJsonBatchCommand command);
    Task DeleteFileAsync(Guid fileId);
    Task DeleteFilesByFileIds(IEnumerable<Guid> fileIds);
    Task DeleteFilesByDossierId(int dossierId);
    /// <summary>
    /// Unlike its neighbours, it is synchronous and takes a database DiskFile entity.
    /// </summary>
    void Compress(DiskFile file);
}
