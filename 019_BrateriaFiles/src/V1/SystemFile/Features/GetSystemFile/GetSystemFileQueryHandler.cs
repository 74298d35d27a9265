/*
 * Answers GetSystemFileQuery by passing the query unchanged to the system file storage service and
 * returning the DTO that the service produces.
 */
using MediatR;
using Brateria.Files.Contracts.V1.SystemFile.Dto;
using Brateria.Files.Contracts.V1.SystemFile.Query;
using Brateria.Files.Services;

namespace Brateria.Files.V1.SystemFile.Features.GetSystemFile;

/// <summary>
/// MediatR query handler for <see cref="GetSystemFileQuery"/>
/// </summary>
public class GetSystemFileQueryHandler : IRequestHandler<GetSystemFileQuery, GetSystemFileResponseDto>
{
    private readonly ISystemFileStorageService _systemFileStorageService;

    public GetSystemFileQueryHandler(ISystemFileStorageService systemFileStorageService)
    {
        _systemFileStorageService = systemFileStorageService;
    }

    public async Task<GetSystemFileResponseDto> Handle(GetSystemFileQuery request, CancellationToken cancellationToken)
    {
        // The response, including any stream it carries, comes straight from the service without
        // further checks.
        return await _systemFileStorageService.GetFileAsync(request);
    }
}
