/*
 * Deletes documents and their related data. PermanentlyDeleteDocumentsByDossierId removes a whole
 * dossier's files, emails, page comments and documents. GetDocumentIdsToDelete collects the IDs of
 * removed documents under given roots, querying each child again and descending depth-first.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.Document.Services;

[ScopedLifetime]
public sealed class DocumentDeletionService : IDocumentDeletionService
{
    private readonly IDocumentRepository _documentRepository;
    private readonly IPageCommentRepository _pageCommentRepository;
    private readonly IEmailRepository _emailRepository;
    private readonly IFileRepository _fileRepository;

    public DocumentDeletionService(
        IDocumentRepository documentRepository,
        IPageCommentRepository pageCommentRepository,
        IEmailRepository emailRepository,
        IFileRepository fileRepository)
    {
        _documentRepository = documentRepository;
        _pageCommentRepository = pageCommentRepository;
        _emailRepository = emailRepository;
        _fileRepository = fileRepository;
    }


    public async Task PermanentlyDeleteDocumentsByDossierId(int dossierId)
    {
        // Document IDs are read before any deletion so the files can be deleted by those IDs, and
        // the documents themselves go last.
        var documentIds = await _documentRepository.GetAllDocumentIdsByDossierId(dossierId);
        await _fileRepository.DeleteFilesByDocumentIdsAsync(documentIds);

        await _emailRepository.DeleteEmailsByDossierId(dossierId);

        await _pageCommentRepository.DeleteCommentsByDossierId(dossierId);

        await _documentRepository.DeleteDocumentsByDossierId(dossierId);
    }

    public async Task<IEnumerable<Guid>> GetDocumentIdsToDelete(IEnumerable<Guid> rootIds, int dossierId)
    {
        var removedDocuments = await _documentRepository.GetRemovedDocumentsByIdsIncludingRemovedChildrenAsNoTracking(rootIds, dossierId);
        var documentIds = await GetDocumentIdsToDeleteFromHierarchy(removedDocuments);
        // An ID reached along more than one path through the fetched lists appears only once in
        // the result.
        return documentIds.Distinct().ToList();
    }

    public async Task<List<Guid>> GetDocumentIdsToDeleteFromHierarchy(IEnumerable<Domain.Entities.Document> documents)
    {
        var documentList = documents?.ToList();
        // Null or empty input gives an empty list, which also ends the recursion.
        if (documents == null || documentList.Count == 0)
        {
            return new List<Guid>();
        }

        var ids = new List<Guid>();

        foreach (var document in documentList)
        {
            ids.Add(document.Id);
            if (document.ChildDocuments != null && document.ChildDocuments.Count > 0)
            {
                foreach (var childDocument in document.ChildDocuments)
                {
                    // Each child is fetched on its own, one repository call per child, and the
                    // documents returned are walked recursively. The list therefore follows
                    // depth-first order and may repeat IDs.
                    var childItems = await _documentRepository.GetRemovedDocumentsByIdsIncludingRemovedChildrenAsNoTracking(new[] { childDocument.Id }, childDocument.DossierId);
                    var childIds = await GetDocumentIdsToDeleteFromHierarchy(childItems);
                    ids.AddRange(childIds);
                }
            }
        }

        return ids;
    }
}
