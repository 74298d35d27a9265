/*
 * Turns a Files service file response into an ASP.NET Core IFormFile that wraps the same content
 * stream, so the file can be handed on as an uploaded form file. Content, content type and
 * external id are required. The stream is rewound when it can seek, and the form name and file
 * name are built from the external id.
 */
using Microsoft.AspNetCore.Http;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Files.Contracts.V1.File.Dto;

namespace Brateria.DossierManager.V1.Document.Creators;

[ScopedLifetime]

public class FormFileCreator : ICreator<GetFileResponseDto, IFormFile>
{
    public ValueTask<IFormFile> CreateAsync(GetFileResponseDto source)
    {
        if (source.FileContent == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.FileContent));
        }
        if (source.ContentType == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.ContentType));
        }
        if (source.FileExternalId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.FileExternalId));
        }

        // Rewinding lets the form file be read from the start even if the stream was already read;
        // a stream that cannot seek is used from its current position.
        if (source.FileContent.CanSeek)
            source.FileContent.Seek(0, SeekOrigin.Begin);

        Stream stream = source.FileContent;
        long position = 0;
        long length = source.FileContent.Length;
        string name = $"{source.FileExternalId.Value}";
        // The external id followed by Extension, so an id value plus ".pdf" gives "<id>.pdf"; a
        // null Extension leaves just the id.
        string fileName = $"{source.FileExternalId.Value}{source.Extension}"; 

        // Object initializers assign in order, and FormFile keeps its content type inside its
        // header dictionary, so Headers must be set before ContentType.
        var result = new FormFile(stream, position, length, name, fileName)
        {
            Headers = new HeaderDictionary(),
            ContentType = source.ContentType
        };

        return ValueTask.FromResult<IFormFile>(result);
    }
}
