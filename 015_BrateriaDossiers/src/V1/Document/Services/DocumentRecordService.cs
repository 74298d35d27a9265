/*
 * Builds one DocumentRecord per document by copying its identity, file metadata, hierarchy and
 * deduplication fields, then stores them all with a single AddRange call. Nothing is read back or
 * checked, and an empty input still reaches AddRange with an empty list.
 */
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.Document.Services;

/// <summary>
/// Service for creating document records
/// </summary>
[ScopedLifetime]
internal sealed class DocumentRecordService(
    ILogger<DocumentRecordService> logger,
    IDocumentRecordRepository documentRecordRepository) : IDocumentRecordService
{
    private readonly ILogger<DocumentRecordService> _logger = logger;
    private readonly IDocumentRecordRepository _documentRecordRepository = documentRecordRepository;

    /// <summary>
    /// Create document records for documents in bulk
    /// </summary>
    public async Task CreateRecords(IReadOnlyCollection<Domain.Entities.Document> documents)
    {
        var documentRecords = new List<DocumentRecord>();
        foreach (var document in documents)
        {
            // The record reuses the document's own Id, so each record can be matched to its
            // document one to one, and the three deduplication flags are copied as they stand at
            // call time.
            documentRecords.Add(new DocumentRecord
            {
                Id = document.Id,
                DossierId = document.DossierId,
                DocumentId = document.DocumentId,
                OriginalFileCreatedBy = document.OriginalFileCreatedBy,
                DocumentHash = document.DocumentHash,
                OriginalFileCreationDate = document.OriginalFileCreationDate,
                OriginalFileLastModifiedDate = document.OriginalFileLastModifiedDate,
                FileName = document.FileName,
                OriginalFileName = document.OriginalFileName,
                ParentDocumentId = document.ParentDocumentId,
                RootDocumentId = document.RootDocumentId,
                OrderIndex = document.OrderIndex,
                HierarchyString = document.HierarchyString,

                // Deduplication audit fields
                IsDeduplicated = document.IsDeduplicated,
                IsRemoved = document.IsRemoved,
                IsRemovedWithDeduplication = document.IsRemovedWithDeduplication
                
            });
        }

        // All records are handed to the repository together rather than one call per document.
        await _documentRecordRepository.AddRange(documentRecords);
    }
}
