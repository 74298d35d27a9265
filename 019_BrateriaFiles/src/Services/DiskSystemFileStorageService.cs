/*
 * Keeps one record per system file external id and returns stored records as response DTOs.
 * Creating is a no-op when a record with that id already exists. Reading throws when the record is
 * missing instead of returning null.
 */
using System.Data;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Files.Configuration;
using Brateria.Files.Contracts.V1.SystemFile.Command;
using Brateria.Files.Contracts.V1.SystemFile.Dto;
using Brateria.Files.Contracts.V1.SystemFile.Query;
using Brateria.Files.DbModel;
using Brateria.Files.Providers;
using Brateria.Files.Repository;

namespace Brateria.Files.Services;

[ScopedLifetime]
public class DiskSystemFileStorageService : ISystemFileStorageService
{
    private readonly ISystemFileRepository _repository;
    private readonly ICreator<CreateSystemFileRequestDto, DiskSystemFile> _createFileCreator;
    private readonly ICreator<DiskSystemFile, GetSystemFileResponseDto> _getFileCreator;
    private readonly FileSettings _fileSettings;
    private readonly ISignedInUserProvider _signedInUserProvider;

    public DiskSystemFileStorageService(FileSettings fileSettings, ISignedInUserProvider signedInUserProvider, ICreator<CreateSystemFileRequestDto, DiskSystemFile> createFileCreator, ISystemFileRepository repository, ICreator<DiskSystemFile, GetSystemFileResponseDto> getFileCreator)
    {
        _fileSettings = fileSettings;
        _signedInUserProvider = signedInUserProvider;
            _createFileCreator = createFileCreator;
        _repository = repository;
        _getFileCreator = getFileCreator;
    }

    public async Task CreateSystemFileAsync(CreateSystemFileCommand command)
    {
        if (command.File == null)
        {
            throw new RequiredPropertyIsNullException(nameof(command.File));
        }

        if (command.File.FileExternalId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(command.File.FileExternalId));
        }

        // The lookup comes before the creator runs, so a duplicate request neither builds nor
        // stores anything and leaves the existing record unchanged.
        var existingSystemFile = await _repository.GetDiskSystemFileAsync(command.File.FileExternalId.Value);

        if (existingSystemFile != null)
        {
            return;
        }

        var newFile = await _createFileCreator.CreateAsync(command.File);

        await _repository.CreateDiskSystemFileAsync(newFile);
    }

    public async Task<GetSystemFileResponseDto?> GetFileAsync(GetSystemFileQuery query)
    {
        if (query.ExternalId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(query.ExternalId));
        }

        var dbFile = await _repository.GetDiskSystemFileAsync(query.ExternalId.Value);
        // Although the return type allows null, a missing record throws DBConcurrencyException, so
        // callers get an exception rather than null.
        if (dbFile == null)
        {
            throw new DBConcurrencyException($"Requested file with externalId: {query.ExternalId} does not exist. this error should not occur");
        }

        return await _getFileCreator.CreateAsync(dbFile);
    }
}
