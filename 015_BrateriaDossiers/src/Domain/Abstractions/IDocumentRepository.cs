/*
 * Declares the persistence contract for Document entities: creating them, querying them by
 * dossier, id, parent, root, hash, transaction or similarity group, and updating tags, hashes,
 * order indices, locks and similarity scores. It also covers marking documents removed, restoring
 * them and deleting them. Many methods take a dossierId beside the document ids. Query names state
 * which related data comes back (dossier, files, children). Document identifiers are Guids, while
 * dossiers are identified by int.
 */
using Brateria.Dossiers.Contracts.V1.Inventory.Dto;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using System.Runtime.InteropServices;

namespace Brateria.Dossiers.Domain.Abstractions;

public interface IDocumentRepository
{
    /// <summary>
    /// Returns the new document's Guid, the same type the documentId parameters use throughout this
    /// contract.
    /// </summary>
    Task<Guid> CreateDocumentAsync(Document document);

    Task<IReadOnlyCollection<Document>> GetDocumentsByDossierIdAsync(int dossierId);

    Task<IEnumerable<Guid>> GetAllDocumentIdsByDossierId(int dossierId);

    Task<IEnumerable<Document>> GetAllRootDocuments(int dossierId);

    Task<Document> GetDocumentIncludingDossier(Guid documentId);

    Task<Document> GetDocumentIncludingDossierAndFiles(Guid documentId);

    Task<IReadOnlyCollection<Document>> GetDocumentsByDossierIdAllTypesAsync(int dossierId);

    Task<IReadOnlyCollection<Document>> GetSimilarDocumentsByDossierIdAsync(int dossierId);

    /// <summary>
    /// Every filter is optional and defaults to null or false. page defaults to 0 and pageSize to
    /// 10. The result pairs one page of items with a total count.
    /// </summary>
    Task<(IReadOnlyCollection<Document> Items, int TotalCount)> GetHierarchicalDocumentsByDossierIdAsync(int dossierId, Guid? subsetId = null, string searchTerm = null, List<DocumentState> states = null, List<string> tags = null, List<Guid> subsets = null, bool? sortAscending = null, bool? isRemoved = null, string orderByFieldName = null, int page = 0, int pageSize = 10, bool onlyWithPageComments = false, bool includeSystemNoteSearch = false);

    Task<IEnumerable<Document>> GetAllDocumentsFromParentId(Guid parentId);

    Task<string[]> GetUsedDocumentTagsByDossierIdAsync(int dossierId);

    Task<Document> GetDocumentByIdAsync(Guid documentId);

    Task UpdateDocumentTagsAsync(Guid documentId, string[] tags);
    Task UpdateDocumentAsync(Document document);

    Task UpdateDocumentsAsync(IEnumerable<Document> documents);
    /// <summary>
    /// Takes no arguments, unlike the entity-taking updates above, so whatever it persists is not
    /// passed in by the caller.
    /// </summary>
    Task UpdateDocuments();
    /// <summary>
    /// Takes the parent as an int, whereas documents are otherwise addressed by Guid here.
    /// </summary>
    Task<int> GetNextChildOrderIndexAsync(int parentDocumentId, int dossierId);
    /// <summary>
    /// refusalGround and comment default to null, so documents can be marked removed without giving
    /// either.
    /// </summary>
    Task MarkDocumentsAsRemovedAsync(IEnumerable<Guid> documentIds, int dossierId, string refusalGround = null, string comment = null);

    Task RestoreDocumentsAsync(IEnumerable<Guid> documentIds, int dossierId);

    /// <summary>
    /// Unlike MarkDocumentsAsRemovedAsync and RestoreDocumentsAsync, this takes no dossierId and is
    /// scoped by the document ids alone.
    /// </summary>
    Task MarkDocumentsDeleted(IEnumerable<Guid> documentsToDelete);

    Task DeleteDocumentsByDossierId(int dossierId);

    Task<IReadOnlyCollection<Document>> GetDuplicateDocumentsAsync(Guid documentId, int dossierId);

    Task<ICollection<Document>> GetDocumentsByIdsIncludingChildren(IEnumerable<Guid> documentIds, int dossierId);
    Task<ICollection<Document>> GetRemovedDocumentsByIdsIncludingRemovedChildrenAsNoTracking(IEnumerable<Guid> documentIds, int dossierId);
    /// <summary>
    /// orderByFieldName defaults to null and orderAscending to true. The IncludingRemoved variant
    /// below has the same defaults.
    /// </summary>
    Task<ICollection<Document>> GetDocumentsByIdsIncludingFiles(IEnumerable<Guid> documentIds, int dossierId, string orderByFieldName = null, bool orderAscending = true);
    Task<ICollection<Document>> GetDocumentsByIdsIncludingFilesIncludingRemoved(IEnumerable<Guid> documentIds, int dossierId, string orderByFieldName = null, bool orderAscending = true);
    Task<IReadOnlyCollection<Document>> GetDocumentsWithFilesByDocumentIdsExcludingFileTypes(IEnumerable<Guid> ids, IEnumerable<FileType> excludedFileTypes);
    Task<IReadOnlyCollection<Document>> GetDocumentsWithFilesByDossierIdExcludingFileTypes(int dossierId, IEnumerable<FileType> excludedFileTypes, string orderByFileName = null, bool sortAscending = true);
    Task UpdateDocumentHash(Guid documentId, string hash, int dossierId);

    /// <summary>
    /// Returns the Guid of the new transaction, which is the kind of id
    /// GetAllDocumentsFromTransaction takes.
    /// </summary>
    Task<Guid> CreateTransaction(Guid documentId, int dossierId);
    Task<IReadOnlyCollection<Document>> GetAllDocumentsFromTransaction(Guid transactionId);

    Task SetHasEmailCluster(Guid documentId, int dossierId);

    Task<IReadOnlyCollection<Document>> GetDocumentsBySimilarityGroupIdsAsync(Guid SimilarityGroupId, int dossierId);

    Task<bool> HasChild(Guid documentId, int dossierId);

    Task UpdateDocumentSimilarities(Guid docAId, Guid docBId, double similarityScore, int dossierId);

    /// <summary>
    /// Returns (DocumentId, SimilarityScore) pairs for one root document.
    /// UpdateDocumentSimilarities writes a score for a pair given as two document ids.
    /// </summary>
    Task<List<(Guid DocumentId, double SimilarityScore)>> GetSimilaritiesForDocumentAsync(Guid rootDocId, int dossierId);

    Task UnlockDocumentUserId(Guid documentId, Guid userId);

    /// <summary>
    /// Batch form of UnlockDocumentUserId. Unlike the single call, it returns a list of Guids.
    /// </summary>
    Task<List<Guid>> UnlockDocumentsUserIdAsync(IEnumerable<Guid> documentIds, Guid userId);

    /// <summary>
    /// allDocuments is required. It is followed by the same optional filters as
    /// GetHierarchicalDocumentsByDossierIdAsync, but here sortAscending defaults to false instead
    /// of null. There are no paging arguments, so the result is one whole collection.
    /// </summary>
    Task<IReadOnlyCollection<Document>> GetDocumentHierarchyFromDocumentIds(List<Guid> documentIds, int dossierId, bool allDocuments, Guid? subsetId = null, string searchTerm = null, List<DocumentState> states = null, List<string> tags = null, List<Guid> subsets = null, string orderByFieldName = null, bool? sortAscending = false, bool? isRemoved = null, bool onlyWithPageComments = false, bool includeSystemNoteSearch = false);

    /// <summary>
    /// The result maps each hash string to a list of documents within the given dossier.
    /// </summary>
    Task<Dictionary<string, List<Document>>> GetDocumentsByHash(HashSet<string> hashes, int dossierId);
    Task SetDuplicateCountOfDossier(int dossierId);
    Task<List<Document>> GetDocumentsByRootId(Guid rootDocumentId, int dossierId);
    /// <summary>
    /// Works on a whole dossier through a final index and a shift amount, not through document ids.
    /// </summary>
    Task UpdateDocumentOrderIndices(int dossierId, int finalIndex, int shift);
    /// <summary>
    /// Not scoped to a dossier. Filtering is by state lists and tenant ids, with page 0 and
    /// pageSize 10 as defaults.
    /// </summary>
    Task<IReadOnlyCollection<Document>> GetAllFaultyDocumentsAsync(int page = 0, int pageSize = 10, string searchTerm = null, List<DocumentState> states = null, List<DocumentState> processStates = null, List<DocumentState> errorStates = null, List<Guid> virtualTenantIds = null, List<Guid> idpTenantIds = null);
    
    /// <summary>
    /// Returns one list per filter kind that the faulty-document queries below accept. There is no
    /// idpTenantIds list, and those queries take no such argument either.
    /// </summary>
    Task<(List<DocumentState> States, List<DocumentState> ProcessStates, List<DocumentState> ErrorStates, List<Guid> VirtualTenants)> GetFaultyDocumentFilterValues();
    Task<List<int>> GetFaultyDocumentDossierIdsAsync(string searchTerm, List<DocumentState> states, List<DocumentState> processStates, List<DocumentState> errorStates, List<Guid> virtualTenantIds);
    /// <summary>
    /// Takes the same filter arguments as GetFaultyDocumentsCount below, so a page and its total
    /// can be built from one set of filters.
    /// </summary>
    Task<List<Document>> GetFaultyDocuments(int page, int pageSize, string searchTerm, List<DocumentState> states, List<DocumentState> processStates, List<DocumentState> errorStates, List<Guid> virtualTenantIds);
    Task<int> GetFaultyDocumentsCount(string searchTerm, List<DocumentState> states, List<DocumentState> processStates, List<DocumentState> errorStates, List<Guid> virtualTenantIds);
    Task<Dictionary<int, Guid?>> GetVirtualTenantIdsByDossierIdsAsync(IEnumerable<int> dossierIds);
    /// <summary>
    /// Reads one slice of a dossier's documents through skip and take. For example, skip 200 and
    /// take 100 give the third batch of 100.
    /// </summary>
    Task<IReadOnlyCollection<Document>> GetDocumentsByDossierIdBatchedAsNoTracking(int dossierId, int skip, int take);
    Task<int> GetDocumentCountByDossierId(int dossierId);

    Task<List<Document>> GetDocumentsByIdsAsync(IEnumerable<Guid> ids);
}
