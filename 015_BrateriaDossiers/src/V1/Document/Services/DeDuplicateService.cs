/*
 * Runs duplicate detection over a batch of documents. It gathers the distinct non-null hashes,
 * loads the documents with those hashes from the repository for the first document's dossier, and
 * then walks each non-zip root's tree with one shared DeDuplicateHelper. The helper is reused
 * across roots, so its RootDocument and IsRootCanonical are reset before each traversal.
 */
using System.Diagnostics;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Constants;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Helpers;
using Microsoft.Extensions.Logging;

namespace Brateria.Dossiers.V1.Document.Services;

[ScopedLifetime]
public class DeDuplicateService : IDeDuplicateService
{
    private readonly IDocumentRepository _documentRepository;
    private readonly ILogger<DeDuplicateService> _logger;

    public DeDuplicateService(IDocumentRepository documentRepository, ILogger<DeDuplicateService> logger)
    {
        _documentRepository = documentRepository;
        _logger = logger;
    }

    public async Task DeDuplicate(IEnumerable<Domain.Entities.Document> documents)
    {
        var sw = Stopwatch.StartNew();
        var hashes = new HashSet<string>();

        var documentList = documents.ToList();

        foreach (var document in documentList)
        {
            if (document.DocumentHash != null)
                hashes.Add(document.DocumentHash);
        }

        // A batch without any hash returns before the repository call and without logging the
        // timing.
        if (hashes.Count == 0)
            return;

        // Roots are documents whose RootDocumentId equals their own Id, and roots whose original
        // extension is a zip type are skipped.
        var rootDocuments = documentList
            .Where(d => d.RootDocumentId == d.Id && !FileExtensionConstants.ZipFileTypes.Contains(d.OriginalFileExtension));

        // Child lists are keyed by parent id so the helper can descend the tree without further
        // queries.
        var childrenByParentId = documentList
            .Where(d => d.ParentDocumentId.HasValue)
            .GroupBy(d => d.ParentDocumentId!.Value)
            .ToDictionary(g => g.Key, g => g.ToList());

        var existingDocumentsByHash = await _documentRepository.GetDocumentsByHash(
            hashes,
            documentList.First().DossierId);

        var helper = new DeDuplicateHelper(childrenByParentId, existingDocumentsByHash);

        foreach (var rootDocument in rootDocuments)
        {
            helper.RootDocument = rootDocument;
            helper.IsRootCanonical = helper.IsCanonical(rootDocument);
            helper.TraverseAndDeduplicate(helper.RootDocument);
        }
        _logger.LogDebug("Executed DeDuplicateService.DeDuplicate in {ElapsedMs}ms", sw.ElapsedMilliseconds);

    }
}
