/*
 * Contract that tries to recover a collection of documents, returns a RecoverFaultyDocumentsResult
 * and honours cancellation.
 */
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Abstractions;

public interface IRecoverFaultyDocumentsService
{
    Task<RecoverFaultyDocumentsResult> RecoverAsync(ICollection<Document> documents, CancellationToken cancellationToken);
}
