/*
 * Stores and reads files kept as database records. Each write checks the command's payload, turns
 * the request DTO into a DatabaseFile through an injected creator, and passes it to the
 * repository's create-or-update call. Reads go the other way: they fetch by external id and map
 * the record to a response DTO. The class is partial, so its other members share these injected
 * fields.
 */
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.Contracts.V1.File.Query;
using Brateria.Files.DbModel;
using Brateria.Files.Repository;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Files.Configuration;
using Brateria.Files.Providers;
using Microsoft.Extensions.Logging;

namespace Brateria.Files.Services;

public partial class DatabaseFileStorageService : IFileStorageService
{
    private readonly IFileRepository _repository;
    private readonly ICreator<CreateOrUpdateFileRequestDto, DatabaseFile> _createFileCreator;
    private readonly ICreator<CreateOrUpdateFileUnauthorizedRequestDto, DatabaseFile> _createFileUnauthorizedCreator;
    private readonly ICreator<DatabaseFile, GetFileResponseDto> _getFileCreator;
    private readonly ISignedInUserProvider _signedInUserProvider;
    private readonly ILogger<DatabaseFileStorageService> _logger;
    /// <summary>
    /// Nullable and defaulted to null in the constructor, so any code that reads it must handle its
    /// absence.
    /// </summary>
    private readonly FileSettings? _fileSettings;

    /// <summary>
    /// FileSettings is registered only with the file-system storage; without it the export
    /// members have no export folder and throw.
    /// </summary>
    public DatabaseFileStorageService(
        IFileRepository repository,
        ICreator<CreateOrUpdateFileRequestDto, DatabaseFile> createFileCreator,
        ICreator<CreateOrUpdateFileUnauthorizedRequestDto, DatabaseFile> createFileUnauthorizedCreator,
        ICreator<DatabaseFile, GetFileResponseDto> getFileCreator,
        ISignedInUserProvider signedInUserProvider,
        ILogger<DatabaseFileStorageService> logger,
        FileSettings? fileSettings = null)
    {
        _repository = repository;
        _createFileCreator = createFileCreator;
        _createFileUnauthorizedCreator = createFileUnauthorizedCreator;
        _getFileCreator = getFileCreator;
        _signedInUserProvider = signedInUserProvider;
        _logger = logger;
        _fileSettings = fileSettings;
    }

    public async Task CreateOrUpdateFileAsync(CreateOrUpdateFileCommand command)
    {
        // Only the presence of the payload is checked here. The creator does the DTO-to-entity
        // mapping, and the repository decides whether the call inserts or updates.
        if (command.File == null)
        {
            throw new RequiredPropertyIsNullException(nameof(CreateOrUpdateFileCommand.File));
        }

        var databaseFile = await _createFileCreator.CreateAsync(command.File);
        await _repository.CreateOrUpdateDatabaseFileAsync(databaseFile);
    }
    
    public async Task CreateOrUpdateFileUnauthorizedAsync(CreateOrUpdateFileUnauthorizedCommand command)
    {
        if (command.File == null)
        {
            throw new RequiredPropertyIsNullException(nameof(CreateOrUpdateFileUnauthorizedCommand.File));
        }

        // This path requires an external id before mapping, which the signed-in path does not
        // check, so the target record is always named explicitly.
        if (!command.File.FileExternalId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(CreateOrUpdateFileUnauthorizedRequestDto.FileExternalId));
        }

        var databaseFile = await _createFileUnauthorizedCreator.CreateAsync(command.File);
        await _repository.CreateOrUpdateDatabaseFileAsync(databaseFile);
    }

    public async Task<GetFileResponseDto?> GetFileAsync(GetFileByExternalIdQuery query)
    {
        // A missing id is a caller error and throws. An id with no stored record is a normal
        // outcome and returns null.
        if (!query.ExternalId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(query.ExternalId));
        }

        var databaseFile = await _repository.GetDatabaseFileAsync(query.ExternalId.Value);
        if (databaseFile == null)
        {
            return null;
        }

        // The record is mapped to a response DTO only when the repository actually returned one.
        return await _getFileCreator.CreateAsync(databaseFile);
    }
}
