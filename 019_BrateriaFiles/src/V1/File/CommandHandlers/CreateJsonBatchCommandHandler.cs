/*
 * Handles a JSON batch request by passing it to the file storage service's CreateExportBatchAsync
 * overload for this command type and returning that result as it is.
 */
using MediatR;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.Services;

namespace Brateria.Files.V1.File.CommandHandlers;

public class CreateJsonBatchCommandHandler : IRequestHandler<CreateJsonBatchCommand, CreateJsonBatchResponseDto>
{
    private readonly IFileStorageService _fileStorageService;

    public CreateJsonBatchCommandHandler(IFileStorageService fileStorageService)
    {
        _fileStorageService = fileStorageService;
    }

    public async Task<CreateJsonBatchResponseDto> Handle(CreateJsonBatchCommand request, CancellationToken cancellationToken)
    {
        // The cancellation token is not passed on to the storage service.
        return await _fileStorageService.CreateExportBatchAsync(request);
    }
}
