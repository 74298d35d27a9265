/*
 * Contract for one asynchronous DeDuplicate pass over a set of documents; it returns no result.
 */
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Abstractions;

public interface IDeDuplicateService
{
    Task DeDuplicate(IEnumerable<Document> documents);
}
