/*
 * Handles a request to create an export batch by passing the whole command to the file storage
 * service and returning its response unchanged.
 */
using MediatR;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.Services;

namespace Brateria.Files.V1.File.CommandHandlers;

public class CreateExportBatchCommandHandler : IRequestHandler<CreateExportBatchCommand, CreateExportBatchResponseDto>
{
    private readonly IFileStorageService _fileStorageService;

    public CreateExportBatchCommandHandler(IFileStorageService fileStorageService)
    {
        _fileStorageService = fileStorageService;
    }

    public async Task<CreateExportBatchResponseDto> Handle(CreateExportBatchCommand request, CancellationToken cancellationToken)
    {
        // The cancellation token is not passed on, so cancelling the request does not reach the
        // storage call.
        return await _fileStorageService.CreateExportBatchAsync(request);
    }
}
