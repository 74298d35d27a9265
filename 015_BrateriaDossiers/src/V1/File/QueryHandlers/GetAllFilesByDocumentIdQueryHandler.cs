/*
 * Answers a query for every file attached to one document. It rejects a request without a document
 * id, loads the matching file entities from the repository and maps each one to a response DTO
 * through the injected creator.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.File.Dto;
using Brateria.Dossiers.Contracts.V1.File.Query;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.File.QueryHandlers;

internal sealed class GetAllFilesByDocumentIdQueryHandler(IFileRepository fileRepository, ICreator<Domain.Entities.File, GetFileResponseDto> fileCreator) : IRequestHandler<GetAllFilesByDocumentIdQuery, IEnumerable<GetFileResponseDto>>
{
    public async Task<IEnumerable<GetFileResponseDto>> Handle(GetAllFilesByDocumentIdQuery request, CancellationToken cancellationToken)
    {
        // A missing id fails here, before any repository call is made.
        if (!request.DocumentId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.DocumentId));
        }

        var files = await fileRepository.GetAllFilesByDocumentIdAsync(request.DocumentId.Value);

        return await files.SelectAsync(fileCreator.CreateAsync);
    }
}
