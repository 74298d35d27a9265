using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Files.Contracts.V1.File.Query;
using Brateria.Files.Services;

namespace Brateria.Files.V1.File.QueryHandlers;

/// <summary>
/// Handler for the <see cref="GetFilePathByExternalIdQuery"/> query to retrieve the file path from the file storage.
/// </summary>
public class GetFilePathByExternalIdQueryHandler : IRequestHandler<GetFilePathByExternalIdQuery, string>
{
    private readonly IFileStorageService _fileStorageService;

    public GetFilePathByExternalIdQueryHandler(IFileStorageService fileStorageService)
    {
        _fileStorageService = fileStorageService;
    }

    /// <summary>
    /// Handle method for <see cref="GetFilePathByExternalIdQuery"/>
    /// </summary>
    public async Task<string> Handle(GetFilePathByExternalIdQuery request, CancellationToken cancellationToken)
    {
        // ExternalId is nullable on the query but required here. ShouldExtract is forwarded as
        // given.
        if (!request.ExternalId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.ExternalId));
        }

        return await _fileStorageService.GetFilePathAsync(request.ExternalId.Value, request.ShouldExtract);
    }
}
