/*
 * Wraps MediatR requests for creating and reading a document's stored files, and reads manual
 * files from a Manuals folder beside the application. Creating a file takes two sends. The first
 * makes sure a file record exists for the document and file type and returns its FileId; the
 * second uploads the form file under that ID. Reading goes the other way: a document ID and file
 * type give the file record, and its FileId is then used to fetch a path or content.
 */
using Microsoft.AspNetCore.Http;
using MediatR;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.DossierManager.Abstractions;
using Brateria.Dossiers.Contracts.V1.File.Command;
using Brateria.Dossiers.Contracts.V1.File.Dto;
using Brateria.Dossiers.Contracts.V1.File.Enums;
using Brateria.Dossiers.Contracts.V1.File.Query;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.Contracts.V1.File.Query;
using GetFileByExternalIdQuery = Brateria.Files.Contracts.V1.File.Query.GetFileByExternalIdQuery;
using GetFileResponseDto = Brateria.Files.Contracts.V1.File.Dto.GetFileResponseDto;


namespace Brateria.DossierManager.Services;

[ScopedLifetime]
public class FileService(ISender sender) : IFileService
{
    private readonly ISender _sender = sender;

    public async Task CreateFile(Guid documentId, int dossierId, IFormFile file, FileType fileType)
    {
        // The extension is taken from the uploaded file name, so "report.pdf" gives ".pdf".
        var createFileIfNotExistsCommand = new CreateFileIfNotExistsCommand
        {
            File = new CreateFileIfNotExistsRequestDto
            {
                DocumentId = documentId,
                Extension = Path.GetExtension(file.FileName),
                FileType = fileType
            }
        };
        var fileCreationResponse = await _sender.Send(createFileIfNotExistsCommand);

        var createOrUpdateCommand = new CreateOrUpdateFileCommand
        {
            File = new CreateOrUpdateFileRequestDto
            {
                DossierId = dossierId,
                FileExternalId = fileCreationResponse.FileId,
                FormFile = file,
            }
        };
        // Must run after the first send, because it needs the FileId that send returned.
        await _sender.Send(createOrUpdateCommand);
    }

    /// <summary>
    /// Follows the same two steps, but the upload goes through the unauthorized command variant and
    /// carries the external tenant ID.
    /// </summary>
    public async Task CreateFile(Guid documentId, Guid externalTenantId, int dossierId, IFormFile file, FileType fileType)
    {
        var createFileIfNotExistsCommand = new CreateFileIfNotExistsCommand
        {
            File = new CreateFileIfNotExistsRequestDto
            {
                DocumentId = documentId,
                Extension = Path.GetExtension(file.FileName),
                FileType = fileType
            }
        };

        var fileCreationResponse = await _sender.Send(createFileIfNotExistsCommand);

        // Create or update the file in the file storage
        var createOrUpdateFileCommand = new CreateOrUpdateFileUnauthorizedCommand
        {
            File = new CreateOrUpdateFileUnauthorizedRequestDto
            {
                DossierId = dossierId,
                FileExternalId = fileCreationResponse.FileId,
                FormFile = file,
                ExternalTenantId = externalTenantId
            }
        };
        
        await _sender.Send(createOrUpdateFileCommand);
    }

    public async Task<string> GetFilePath(FileType fileType, Guid documentId)
    {
        var documentFileTypeQuery = new GetFileByDocumentIdAndFileTypeQuery
        {
            FileType = fileType,
            DocumentId = documentId
        };

        var document = await _sender.Send(documentFileTypeQuery);
        // Covers both a missing record and a record with no FileId, since the later queries need
        // the FileId value.
        if (document?.FileId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(document.FileId));
        }

        // Check to see if we need to extract the file before converting it to a PDF
        if (fileType == FileType.Document)
        {
            // Document files are requested with ShouldExtract set; all other file types use the
            // default query.
            var extractQuery = new GetFilePathByExternalIdQuery { ExternalId = document.FileId.Value, ShouldExtract = true };
            return await _sender.Send(extractQuery);
        }

        var query = new GetFilePathByExternalIdQuery
        {
            ExternalId = document.FileId.Value,
        };

        return await _sender.Send(query);
    }

    /// <summary>
    /// Does the same lookup as GetFilePath, but returns the file response from the external-ID
    /// query instead of a path.
    /// </summary>
    public async Task<GetFileResponseDto> GetFile(FileType fileType, Guid documentId)
    {
        var documentFileTypeQuery = new GetFileByDocumentIdAndFileTypeQuery
        {
            FileType = fileType,
            DocumentId = documentId
        };

        var document = await _sender.Send(documentFileTypeQuery);
        if (document?.FileId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(document.FileId));
        }

        var query = new GetFileByExternalIdQuery
        {
            ExternalId = document.FileId.Value,
        };

        return await _sender.Send(query);
    }

    /// <summary>
    /// Returns null when the file is absent. Otherwise the caller receives an open read stream and
    /// is responsible for disposing it.
    /// </summary>
    public async Task<Stream?> GetManualAsync(string fileName)
    {
        var manualsPath = Path.Combine(AppContext.BaseDirectory, "Manuals", fileName);

        if (!File.Exists(manualsPath))
        {
            return null;
        }

        // The file is opened synchronously; Task.FromResult only wraps the stream to fit the async
        // signature.
        return await Task.FromResult(File.OpenRead(manualsPath));
    }
    
    /// <summary>
    /// Reads the whole file as text from the same Manuals folder, or returns null if the file is
    /// absent.
    /// </summary>
    public async Task<string?> GetMarkDownContent(string fileName)
    {
        var manualsPath = Path.Combine(AppContext.BaseDirectory, "Manuals", fileName);

        if (!File.Exists(manualsPath))
        {
            return null;
        }

        return await File.ReadAllTextAsync(manualsPath);
    }
}
