/*
 * Returns the id of the file for a document and file type, and creates the file only when none is
 * stored yet. The request must carry a file, a document id and a file type. The contract file type
 * is converted to the domain type because the repository lookup takes that form. A hit returns the
 * existing id and writes nothing, so repeated calls for the same pair give the same id; a miss
 * builds the entity through the file creator, persists it and returns the new id.
 */
using Microsoft.Extensions.Logging;
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.File.Command;
using Brateria.Dossiers.Contracts.V1.File.Dto;
using Brateria.Dossiers.Contracts.V1.File.Enums;
using Brateria.Dossiers.Domain.Abstractions;
using DomainEnums = Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.V1.File.Commands;

using Domain = Brateria.Dossiers.Domain.Entities;

/// <summary>
/// Handles the <see cref="CreateFileIfNotExistsCommand"/> by creating a file entity if it was not present already.
/// </summary>
internal sealed class CreateFileIfNotExistsCommandHandler : IRequestHandler<CreateFileIfNotExistsCommand, CreateFileIfNotExistsResponseDto>
{
    private readonly IFileRepository _fileRepository;
    /// <summary>
    /// Builds the entity to insert. It also requires an extension, which this handler does not
    /// check itself.
    /// </summary>
    private readonly ICreator<CreateFileIfNotExistsRequestDto, Domain.File> _fileCreator;
    private readonly ICreator<FileType, DomainEnums.FileType> _fileTypeCreator;
    private readonly ILogger<CreateFileIfNotExistsCommandHandler> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="CreateFileIfNotExistsCommandHandler"/> class.
    /// </summary>
    /// <param name="fileRepository">The file repository.</param>
    /// <param name="fileCreator">The file creator.</param>
    /// <param name="fileTypeCreator">The file type creator.</param>
    /// <param name="logger">The logger.</param>
    public CreateFileIfNotExistsCommandHandler(
        IFileRepository fileRepository,
        ICreator<CreateFileIfNotExistsRequestDto, Domain.File> fileCreator,
        ICreator<FileType, DomainEnums.FileType> fileTypeCreator,
        ILogger<CreateFileIfNotExistsCommandHandler> logger)
    {
        _fileRepository = fileRepository;
        _fileCreator = fileCreator;
        _fileTypeCreator = fileTypeCreator;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<CreateFileIfNotExistsResponseDto> Handle(CreateFileIfNotExistsCommand request, CancellationToken cancellationToken)
    {
        if (request.File == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.File));
        }

        if (request.File.DocumentId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.File.DocumentId));
        }

        if (request.File.FileType == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.File.FileType));
        }

        var fileType = await _fileTypeCreator.CreateAsync(request.File.FileType.Value);

        var existingFile = await _fileRepository.GetFileByDocumentIdAndFileTypeIncludingDocumentAsync(request.File.DocumentId.Value, fileType);
        // An existing match returns here. The request's extension is not compared with it, so the
        // stored file keeps the extension it already has.
        if (existingFile != null)
        {
            return new CreateFileIfNotExistsResponseDto
            {
                FileId = existingFile.Id,
            };
        }

        // The extension is first checked inside the creator, so a request without one still
        // succeeds when the file already exists and fails only on the create path.
        var entityToCreate = await _fileCreator.CreateAsync(request.File);
        var id = await _fileRepository.CreateFileAsync(entityToCreate);

        // Logged only on the create path; returning an existing file logs nothing.
        _logger.LogInformation("New file created successfully with id: {FileId}.", id);

        return new CreateFileIfNotExistsResponseDto
        {
            FileId = id,
        };
    }
}
