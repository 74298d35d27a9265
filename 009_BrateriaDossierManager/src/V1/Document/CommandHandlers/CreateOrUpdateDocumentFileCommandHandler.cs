/*
 * Creates or replaces the single file of a given type (the comment below names original, OCR or
 * cover) that belongs to a document. The handler lists the document's existing files. If none has
 * the requested type, it creates one through the file service. Otherwise it sends an unauthorized
 * create-or-update command aimed at the existing file's id. Both paths carry the tenant id from
 * the request, so no signed-in user's claims are involved.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.DossierManager.Abstractions;
using Brateria.DossierManager.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.File.Enums;
using Brateria.Dossiers.Contracts.V1.File.Query;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Contracts.V1.File.Dto;

namespace Brateria.DossierManager.V1.Document.CommandHandlers;

public class CreateOrUpdateDocumentFileCommandHandler : IRequestHandler<CreateOrUpdateDocumentFileCommand>
{
    private readonly ISender _sender;
    private readonly IFileService _fileService;
    private readonly ILogger<CreateOrUpdateDocumentFileCommandHandler> _logger;

    public CreateOrUpdateDocumentFileCommandHandler(ISender sender, IFileService fileService, ILogger<CreateOrUpdateDocumentFileCommandHandler> logger)
    {
        _sender = sender;
        _fileService = fileService;
        _logger = logger;
    }

    public async Task Handle(CreateOrUpdateDocumentFileCommand request, CancellationToken cancellationToken)
    {
        // get files for document: should be original, ocr or cover 
        var getDocumentFilesQuery = new GetAllFilesByDocumentIdQuery { DocumentId = request.DocumentId };
        // ToList materialises the query result once, so the Any check and the First lookup below
        // share one list.
        var documentFilesResult = (await _sender.Send(getDocumentFilesQuery, cancellationToken)).ToList();

        // if file does not exist, create while unpacking
        if (!documentFilesResult.Any(f => f.FileType == request.FileType))
        {
            await _fileService.CreateFile(request.DocumentId, request.ExternalTenantId, request.DossierId, request.File, request.FileType);
            _logger.LogInformation("[DossierId={DossierId}] successfully created a new file with fileType {FileType} for document with Id {DocumentId}",
                request.DossierId, request.FileType, request.DocumentId);
            return;
        }

        // else update file
        var documentFileToUpdate = documentFilesResult.First(f => f.FileType == request.FileType);
        // The unauthorized variant carries ExternalTenantId explicitly instead of taking it from
        // the caller's claims, matching how this handler receives the tenant.
        var createOrUpdateFileCommand = new CreateOrUpdateFileUnauthorizedCommand
        {
            File = new CreateOrUpdateFileUnauthorizedRequestDto
            {
                DossierId = request.DossierId,
                ExternalTenantId = request.ExternalTenantId,
                FormFile = request.File,
                FileExternalId = documentFileToUpdate.FileId
            }
        };

        await _sender.Send(createOrUpdateFileCommand, cancellationToken);
        _logger.LogInformation("[DossierId={DossierId}] Successfully updated document {DocumentId} file {FileId} with filetype {FileType}.",
            request.DossierId, request.DocumentId, documentFileToUpdate.FileId, request.FileType);
    }
}
