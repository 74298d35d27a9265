/*
 * Projects a stored domain File, with its Document loaded, into the file response. It converts the
 * file type back to the contract enum and takes the display file name from the document.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.File.Dto;
using Brateria.Dossiers.Contracts.V1.File.Enums;
using Domain = Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.File.Creators;

/// <summary>
/// Creates a <see cref="GetFileResponseDto"/> from a <see cref="Domain.Entities.File"/>.
/// </summary>
[ScopedLifetime]
internal sealed class FileCreator : ICreator<Domain.Entities.File, GetFileResponseDto>
{
    private readonly ICreator<Domain.Enums.FileType, FileType> _fileTypeCreator;

    /// <summary>
    /// Initializes a new instance of the <see cref="FileCreator"/> class.
    /// </summary>
    /// <param name="fileTypeCreator">The file type creator.</param>
    public FileCreator(ICreator<Domain.Enums.FileType, FileType> fileTypeCreator)
    {
        _fileTypeCreator = fileTypeCreator;
    }

    /// <inheritdoc />
    public async ValueTask<GetFileResponseDto> CreateAsync(Domain.Entities.File source)
    {
        var fileId = source.Id;
        var fileType = await _fileTypeCreator.CreateAsync(source.FileType);

        // An original file uses the document's original name as stored. Every other type joins the
        // document's FileName and the file's Extension with nothing between them, so "report" and
        // ".pdf" give "report.pdf" only if the extension carries its dot. Document must be loaded,
        // or this line throws.
        var fileName = fileType == FileType.OriginalFile
            ? source.Document.OriginalFileName
            : source.Document.FileName + source.Extension;

        var extension = source.Extension;

        return new GetFileResponseDto
        {
            FileId = fileId,
            FileType = fileType,
            FileName = fileName,
            Extension = extension,
        };
    }
}
