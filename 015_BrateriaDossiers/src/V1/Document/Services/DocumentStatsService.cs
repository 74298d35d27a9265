/*
 * Copies every document of a dossier into history records in pages of 500. It counts the dossier's
 * documents, reads each page without tracking, copies the fields of each one into a DocumentStats
 * and adds that page through the history repository. It then reads the next page.
 */
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Document.Services;

[ScopedLifetime]
internal sealed class DocumentStatsService(
    ILogger<DocumentStatsService> logger,
    IDocumentRepository documentRepository,
    IDocumentHistoryRepository documentHistoryRepository)
    : IDocumentStatsService
{
    public async Task MoveDossierDocuments(int dossierId)
    {
        var documentCount = await documentRepository.GetDocumentCountByDossierId(dossierId);
        // Rounds up so that a partial last page is still read; for example, 1,201 documents gives
        // 2.402, which rounds to 3 pages at offsets 0, 500 and 1000, and 0 documents gives no
        // pages.
        var batches = (int)Math.Ceiling(documentCount / (double)500);
        for (var batch = 0; batch < batches; batch++)
        {
            // The page number times 500 is the offset, and 500 is the page size; the count is
            // taken once before the loop.
            var documentsToMove = await documentRepository.GetDocumentsByDossierIdBatchedAsNoTracking(dossierId, batch * 500, 500);
            var documentHistories = await MapToHistoryDocuments(documentsToMove);
            // Each page is written before the next one is read, so at most one page of entities is
            // held at a time.
            await documentHistoryRepository.AddRange(documentHistories);
        }
    }

    /// <summary>
    /// The mapping runs synchronously and is returned as a completed task; the document's Id is
    /// copied, so each history row keeps the same Id.
    /// </summary>
    private static Task<List<DocumentStats>> MapToHistoryDocuments(IReadOnlyCollection<Domain.Entities.Document> documents)
    {
        var list = new List<DocumentStats>();
        foreach (var document in documents)
        {
            // A field copy: a property added to Document reaches the history record only if it is
            // also listed here.
            list.Add(new DocumentStats
            {
                Id = document.Id,
                DossierId = document.DossierId,
                DocumentId = document.DocumentId,
                UploadedAt = document.UploadedAt,
                UploadedByUserId = document.UploadedByUserId,
                FileName = document.FileName,
                OriginalFileName = document.OriginalFileName,
                Comment = document.Comment,
                CommentFromRemoving = document.CommentFromRemoving,
                IsDeleted = document.IsDeleted,
                TagsRaw = document.TagsRaw,
                ParentDocumentId = document.ParentDocumentId,
                IsRemoved = document.IsRemoved,
                OrderIndex = document.OrderIndex,
                HierarchyString = document.HierarchyString,
                State = document.State,
                ProcessState = document.ProcessState,
                ErrorState = document.ErrorState,
                SystemNote = document.SystemNote,
                IsDeduplicated = document.IsDeduplicated,
                IsRemovedWithDeduplication = document.IsRemovedWithDeduplication,
                IsRefused = document.IsRefused,
                DuplicateCount = document.DuplicateCount,
                RootDocument = document.RootDocument
            });
        }

        return Task.FromResult(list);
    }
}
