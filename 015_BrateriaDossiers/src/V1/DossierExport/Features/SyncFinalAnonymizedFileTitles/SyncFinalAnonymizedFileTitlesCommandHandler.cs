/*
 * Before an export, copies each anonymized document's file name onto its final anonymized file,
 * but only for documents not yet marked in sync. All such files go to the file service in one
 * command. After that succeeds, the documents are flagged as in sync and saved, so the same
 * documents are not sent again.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Dossiers.Contracts.V1.DossierExport.Command;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Files.Contracts.V1.File.Command;

namespace Brateria.Dossiers.V1.DossierExport.Features.SyncFinalAnonymizedFileTitles;

internal sealed class SyncFinalAnonymizedFileTitlesCommandHandler : IRequestHandler<SyncFinalAnonymizedFileTitlesCommand>
{
    private readonly IDocumentRepository _documentRepository;
    private readonly ISender _sender;
    private readonly ILogger<SyncFinalAnonymizedFileTitlesCommandHandler> _logger;

    public SyncFinalAnonymizedFileTitlesCommandHandler(IDocumentRepository documentRepository, ISender sender, ILogger<SyncFinalAnonymizedFileTitlesCommandHandler> logger)
    {
        _documentRepository = documentRepository;
        _sender = sender;
        _logger = logger;
    }

    public async Task Handle(SyncFinalAnonymizedFileTitlesCommand request, CancellationToken cancellationToken)
    {
        // A non-null selection, even an empty one, reads only those ids. Only a null selection
        // reads every document of the dossier, with no file types excluded.
        var documents = request.SelectedDocuments != null
            ? (await _documentRepository.GetDocumentsByIdsIncludingFiles(
                    request.SelectedDocuments, request.DossierId, null, true))
            .ToList()
            : (await _documentRepository.GetDocumentsWithFilesByDossierIdExcludingFileTypes(
                    request.DossierId, [], null, true))
            .ToList();

        // A document needs all three conditions. An anonymized document that has no final
        // anonymized file is left alone and keeps its out-of-sync flag.
        var eligible = documents
            .Where(d => d.State is DocumentState.Anonymized
                        && !d.IsFileNameInSync
                        && d.Files.Any(f => f.FileType is FileType.FinalAnonymized))
            .ToList();

        // With nothing to sync, no command is sent and nothing is saved.
        if (eligible.Count == 0)
        {
            return;
        }

        // Each document uses the first final anonymized file it has. The title sent is the
        // document's FileName.
        var items = eligible.Select(d => new SyncOriginalFileTitleItem
        {
            FileExternalId = d.Files.First(f => f.FileType is FileType.FinalAnonymized).Id,
            Title = d.FileName
        }).ToList();

        await _sender.Send(new SyncOriginalFileTitleCommand { Files = items }, cancellationToken);

        // The flags are set only after the send returns. If the send throws, the documents stay
        // out of sync and are picked up again on the next call.
        foreach (var document in eligible)
        {
            document.IsFileNameInSync = true;
        }

        await _documentRepository.UpdateDocumentsAsync(eligible);

        _logger.LogInformation(
            "[DossierId={DossierId}] Synced embedded title on {Count} final-anonymized file(s).",
            request.DossierId, eligible.Count);
    }
}
