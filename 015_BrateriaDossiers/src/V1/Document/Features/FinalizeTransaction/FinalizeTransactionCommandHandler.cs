/*
 * Closes out an upload transaction: after checking the request, it loads the named document with
 * its dossier, fetches every document sharing the transaction id, and deduplicates them when the
 * dossier asks for it. Each document then has its transaction id cleared and its state settled.
 * Documents in Error or Failure are only marked unpacked, while unpacked others move to New and
 * may drop to Failure if their file name is invalid. Changes are saved through the repository
 * before records are created from the same document objects, and the elapsed time goes to the
 * debug log.
 */
using System.Data;
using System.Diagnostics;

using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Constants;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Constants;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.V1.Document.Features.FinalizeTransaction;

internal sealed class FinalizeTransactionCommandHandler(
    IDocumentRepository documentRepository,
    ILogger<FinalizeTransactionCommandHandler> logger,
    IDocumentStateService stateService,
    IDeDuplicateService deDuplicateService,
    IDocumentRecordService recordService) : IRequestHandler<FinalizeTransactionCommand>
{
    private readonly IDocumentRepository _documentRepository = documentRepository;
    private readonly ILogger<FinalizeTransactionCommandHandler> _logger = logger;
    private readonly IDocumentStateService _stateService = stateService;
    private readonly IDeDuplicateService _deDuplicateService = deDuplicateService;
    private readonly IDocumentRecordService _recordService = recordService;

    public async Task Handle(FinalizeTransactionCommand request, CancellationToken cancellationToken)
    {
        if (request.Transaction == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Transaction));
        }

        if (request.Transaction.DocumentId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Transaction.DocumentId));
        }

        if (request.Transaction.TransactionId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Transaction.TransactionId));
        }

	    var sw = Stopwatch.StartNew();
        // The document is needed here only for its dossier, whose settings steer deduplication
        // below, and a missing document stops the handler before anything is changed.
        var document = await _documentRepository.GetDocumentIncludingDossier(request.Transaction.DocumentId.Value);
        if (document == null)
        {
            throw new DBConcurrencyException("Document Including dossier is null here, this should never happen.");
        }

        var dossier = document.Dossier;

        var transactionDocuments = await _documentRepository.GetAllDocumentsFromTransaction(request.Transaction.TransactionId.Value);

        // Handle Deduplicate after transaction
        if (dossier.Deduplicate)
        {
            // Deduplication runs over the whole transaction list before any state change, on the
            // same objects the loop below then edits.
            await _deDuplicateService.DeDuplicate(transactionDocuments);
        }

        foreach (var transactionDocument in transactionDocuments)
        {
            // Every document has its transaction id cleared, whatever its state, which detaches it
            // from the finished transaction.
            transactionDocument.TransactionId = null;

            // The requested document is marked unpacked before its state is read, so it reaches
            // the New transition unless it is in Error or Failure.
            if (transactionDocument.Id == request.Transaction.DocumentId)
            {
                transactionDocument.IsUnpacked = true;
            }

            var state = await _stateService.GetState(transactionDocument);

            if (state is DocumentState.Error or DocumentState.Failure)
            {
                transactionDocument.IsUnpacked = true;
            }
            else
            {
                if (transactionDocument.IsUnpacked)
                {
                    await _stateService.TransitionToState(transactionDocument, DocumentState.New);
                }

                // Both name checks run in turn, so a name that fails both ends with the too-long
                // message, because that message is written last.
                if (transactionDocument.FileName.IndexOfAny(IllegalCharacterConstants.IllegalFileNameChars) >= 0)
                {
                    transactionDocument.SystemNote = IllegalCharacterConstants.IllegalCharactersMessage;

                    await _stateService.TransitionToState(transactionDocument, DocumentState.Failure);
                }

                // The limit is inclusive: a 150-character name passes and a 151-character name
                // fails.
                if (transactionDocument.FileName.Length > 150)
                {
                    transactionDocument.SystemNote = DocumentConstants.FileNameTooLongMessage;

                    await _stateService.TransitionToState(transactionDocument, DocumentState.Failure);
                }
            }
        }

        // The save call comes before record creation, so the records are built from documents that
        // already carry their new states and cleared ids.
        await _documentRepository.UpdateDocuments();

        await _recordService.CreateRecords(transactionDocuments);

        _logger.LogInformation(
            "Succesfully finalized transaction for document {DocumentId} and transactionId {TransactionId}.",
            request.Transaction.DocumentId.Value,
            request.Transaction.TransactionId.Value);

        _logger.LogDebug("Executed Dossiers.FinalizeTransaction in {ElapsedMs}ms", sw.ElapsedMilliseconds);
    }
}
