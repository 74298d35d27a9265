/*
 * Looks up one file of a document by file type and returns it as a response, or returns null when
 * no such file is stored. Both request fields are required. The contract file type is converted to
 * the domain type for the repository lookup, which loads the file's Document. For the final
 * anonymized type, a title sync command for that one document is sent through the mediator and
 * awaited before the response is built from the file already loaded.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.DossierExport.Command;
using Brateria.Dossiers.Contracts.V1.File.Dto;
using Brateria.Dossiers.Contracts.V1.File.Enums;
using Brateria.Dossiers.Contracts.V1.File.Query;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.File.QueryHandlers;

internal sealed class GetFileByDocumentIdAndFileTypeQueryHandler : IRequestHandler<GetFileByDocumentIdAndFileTypeQuery, GetFileResponseDto>
{
    private readonly IFileRepository _fileRepository;
    private readonly ICreator<Domain.Entities.File, GetFileResponseDto> _fileCreator;
    private readonly ICreator<Contracts.V1.File.Enums.FileType, Domain.Enums.FileType> _fileTypeCreator;
    private readonly ISender _sender;

    public GetFileByDocumentIdAndFileTypeQueryHandler(
        IFileRepository fileRepository,
        ICreator<Domain.Entities.File, GetFileResponseDto> fileCreator,
        ICreator<Contracts.V1.File.Enums.FileType, Domain.Enums.FileType> fileTypeCreator,
        ISender sender)
    {
        _fileRepository = fileRepository;
        _fileCreator = fileCreator;
        _fileTypeCreator = fileTypeCreator;
        _sender = sender;
    }

    public async Task<GetFileResponseDto> Handle(GetFileByDocumentIdAndFileTypeQuery request, CancellationToken cancellationToken)
    {
        if (request.DocumentId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.DocumentId));
        }

        if (request.FileType == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.FileType));
        }

        var fileType = await _fileTypeCreator.CreateAsync(request.FileType.Value);

        var file = await _fileRepository.GetFileByDocumentIdAndFileTypeIncludingDocumentAsync(request.DocumentId.Value, fileType);
        if (file == null)
        {
            // A missing file is reported to the caller as a null result, not as an error.
            return null;
        }

        // The sync runs only for FinalAnonymized files and needs the Document to read the dossier
        // id it is sent for. If the sync fails, the error propagates and no file is returned.
        if (request.FileType == Contracts.V1.File.Enums.FileType.FinalAnonymized)
        {
            if (file.Document == null)
            {
                throw new RequiredPropertyIsNullException(nameof(file.Document));
            }

            await _sender.Send(
                new SyncFinalAnonymizedFileTitlesCommand(){DossierId = file.Document.DossierId, SelectedDocuments = [request.DocumentId.Value]},
                cancellationToken);
        }

        return await _fileCreator.CreateAsync(file);
    }
}
