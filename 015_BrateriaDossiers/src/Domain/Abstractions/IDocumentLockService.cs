/*
 * Contract for document locks held on behalf of a User. Callers either run an action while the
 * documents are locked and get that action's result back, or lock and unlock explicitly.
 * LockDocuments takes each document's optional known state and returns a bool for each document
 * Guid.
 */
using Brateria.Dossiers.Contracts.V1.Document.Enums;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Domain.Abstractions;

public interface IDocumentLockService
{
    Task<T> ExecuteWithDocumentLocksAsync<T>(
        User user,
        ICollection<Document> documents,
        Func<ICollection<Document>, Task<T>> action,
        CancellationToken cancellationToken);

    Task<Dictionary<Guid, bool>> LockDocuments(ICollection<Document> documents, Dictionary<Guid, DocumentState?> documentStates, User user);
    Task UnlockDocuments(IEnumerable<Guid> documentIds, User user);
}
