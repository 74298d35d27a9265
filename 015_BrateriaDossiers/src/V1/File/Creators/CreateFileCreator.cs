/*
 * Builds a new domain File entity from a create-if-not-exists request. File type, document id and
 * extension are required and checked in that order, so the first missing one names the exception.
 * The file type is then converted through the injected contract-to-domain creator.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.File.Dto;
using Brateria.Dossiers.Contracts.V1.File.Enums;
using Domain = Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.File.Creators;

/// <summary>
/// Creates a <see cref="Domain.Entities.File"/> from a <see cref="CreateFileIfNotExistsRequestDto"/>.
/// </summary>
[ScopedLifetime]
internal sealed class CreateFileCreator : ICreator<CreateFileIfNotExistsRequestDto, Domain.Entities.File>
{
    private readonly ICreator<FileType, Domain.Enums.FileType> _fileTypeCreator;

    /// <summary>
    /// Initializes a new instance of the <see cref="CreateFileCreator"/> class.
    /// </summary>
    /// <param name="fileTypeCreator">The file type creator.</param>
    public CreateFileCreator(ICreator<FileType, Domain.Enums.FileType> fileTypeCreator)
    {
        _fileTypeCreator = fileTypeCreator;
    }

    /// <inheritdoc />
    public async ValueTask<Domain.Entities.File> CreateAsync(CreateFileIfNotExistsRequestDto source)
    {
        if (source.FileType == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.FileType));
        }

        if (source.DocumentId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.DocumentId));
        }

        if (source.Extension == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.Extension));
        }

        // The conversion throws for a file type it does not know, so no entity is returned in that
        // case.
        var fileType = await _fileTypeCreator.CreateAsync(source.FileType.Value);

        // Only the document id, the type and the extension are set. Id and every other member keep
        // the defaults the entity gives them.
        return new Domain.Entities.File
        {
            DocumentId = source.DocumentId.Value,
            FileType = fileType,
            Extension = source.Extension,
        };
    }
}
