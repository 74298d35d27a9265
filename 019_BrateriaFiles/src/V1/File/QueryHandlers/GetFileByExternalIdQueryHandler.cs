/*
 * Answers a file lookup by external id by passing the whole query to the storage service and
 * returning its response unchanged. It adds no checks of its own.
 */
using MediatR;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.Contracts.V1.File.Query;
using Brateria.Files.Services;

namespace Brateria.Files.V1.File.QueryHandlers;

/// <summary>
/// Query Handler
/// </summary>
internal sealed class GetFileByExternalIdQueryHandler : IRequestHandler<GetFileByExternalIdQuery, GetFileResponseDto>
{
    private readonly IFileStorageService _fileStorageService;

    public GetFileByExternalIdQueryHandler(IFileStorageService fileStorageService)
    {
        _fileStorageService = fileStorageService;
    }

    /// <summary>
    /// Handle method for <see cref="GetFileByExternalIdQuery"/>
    /// </summary>
    public async Task<GetFileResponseDto> Handle(GetFileByExternalIdQuery request, CancellationToken cancellationToken)
    {
        // The cancellation token is not forwarded to the storage service.
        return await _fileStorageService.GetFileAsync(request);
    }
}
