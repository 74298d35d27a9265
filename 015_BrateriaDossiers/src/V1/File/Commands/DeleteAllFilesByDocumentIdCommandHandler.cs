using Microsoft.Extensions.Logging;
using MediatR;
using Brateria.Dossiers.Contracts.V1.File.Command;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.File.Commands;

/// <summary>
/// Handles the <see cref="DeleteAllFilesByDocumentIdCommand"/> command.
/// </summary>
internal sealed class DeleteAllFilesByDocumentIdCommandHandler : IRequestHandler<DeleteAllFilesByDocumentIdCommand>
{
    private readonly IFileRepository _fileRepository;
    private readonly ILogger<DeleteAllFilesByDocumentIdCommandHandler> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="DeleteAllFilesByDocumentIdCommandHandler"/> class.
    /// </summary>
    /// <param name="fileRepository">The file repository.</param>
    /// <param name="logger">The logger.</param>
    public DeleteAllFilesByDocumentIdCommandHandler(IFileRepository fileRepository, ILogger<DeleteAllFilesByDocumentIdCommandHandler> logger)
    {
        _fileRepository = fileRepository;
        _logger = logger;
    }

    /// <inheritdoc/>
    public async Task Handle(DeleteAllFilesByDocumentIdCommand request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Deleting all files from Database for document id: {DocumentId}", request.DocumentId);
        await _fileRepository.DeleteFilesByDocumentIdAsync(request.DocumentId);
    }
}
