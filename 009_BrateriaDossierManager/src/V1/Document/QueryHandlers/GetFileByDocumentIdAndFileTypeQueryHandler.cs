/*
 * Serves a document's file for preview. The request becomes a Dossiers query, the Dossiers record
 * supplies the file id and name, and that id fetches the content and content type from the Files
 * service. Once the response is built, a Preview activity is published for the dossier and
 * document, and then the result is returned. A missing Dossiers record yields null, while a
 * missing Files entry raises an exception.
 */
using System.Data;
using MediatR;
using Microsoft.AspNetCore.Http;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Contracts.V1.Document.Dto;
using Brateria.DossierManager.Contracts.V1.Document.Query;
using Brateria.Files.Contracts.V1.File.Query;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Files.Contracts.V1.File.Dto;

namespace Brateria.DossierManager.V1.Document.QueryHandlers;

internal sealed class GetFileByDocumentIdAndFileTypeQueryHandler : IRequestHandler<GetDocumentFileQuery?, GetDocumentFileResponseDto>
{
    private readonly ISender _sender;
    private readonly ICreator<GetDocumentFileQuery, Dossiers.Contracts.V1.File.Query.GetFileByDocumentIdAndFileTypeQuery?>
        _fileByDocumentIdAndFileTypeQueryCreator;
    private readonly IActivityService _activityService;

    public GetFileByDocumentIdAndFileTypeQueryHandler(
        ISender sender,
        ICreator<GetDocumentFileQuery, Dossiers.Contracts.V1.File.Query.GetFileByDocumentIdAndFileTypeQuery?> fileByDocumentIdAndFileTypeQueryCreator,
        IActivityService activityService)
    {
        _sender = sender;
        _fileByDocumentIdAndFileTypeQueryCreator = fileByDocumentIdAndFileTypeQueryCreator;
        _activityService = activityService;
    }

    public async Task<GetDocumentFileResponseDto?> Handle(GetDocumentFileQuery request, CancellationToken cancellationToken)
    {
        var query = await _fileByDocumentIdAndFileTypeQueryCreator.CreateAsync(request);

        var fileFromDossiers = await _sender.Send(query, cancellationToken);

        // No Dossiers record for this document and file type means there is nothing to serve, so
        // the handler returns null instead of an error.
        if ((fileFromDossiers == null))
        {
            return null;
        }

        var filesQuery = new GetFileByExternalIdQuery()
        {
            ExternalId = fileFromDossiers.FileId,
        };

        var file = await _sender.Send(filesQuery, cancellationToken);

        if (file == null)
        {
            throw new DBConcurrencyException("Error File does not exist");
        }

        var result = new GetDocumentFileResponseDto()
        {
            FileName = Path.GetFileNameWithoutExtension(fileFromDossiers.FileName) + fileFromDossiers.Extension,
            FileContent = file.FileContent,
            ContentType = file.ContentType
        };

        // Runs only after both lookups succeed, and if publishing throws the caller gets no file.
        // Both ids must be set, because .Value on a null nullable throws.
        await PublishActivity(file.DossierId!.Value, request.DocumentId!.Value);
        return result;
    }
    
    private async Task PublishActivity(int dossierId, Guid documentId)
    {
        var activity = new DocumentActivity()
        {
            DossierId = dossierId,
            DocumentId = documentId,
            TimeStamp = DateTime.UtcNow,
            Type = DocumentActivityType.Preview,
        };
        await _activityService.PublishActivity(activity);
    }
}
