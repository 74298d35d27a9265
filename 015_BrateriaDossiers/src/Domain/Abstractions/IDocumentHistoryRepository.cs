/*
 * Contract that adds a range of DocumentStats entries to history storage.
 */
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Domain.Abstractions;
public interface IDocumentHistoryRepository
{
    Task AddRange(IEnumerable<DocumentStats> documents);
}
