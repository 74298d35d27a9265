/*
 * Contract that stores DocumentRecord entries and reads every record in the hierarchy of a given
 * id.
 */
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Domain.Abstractions;
public interface IDocumentRecordRepository
{
    Task AddRange(IEnumerable<DocumentRecord> documents);
    Task<IReadOnlyCollection<DocumentRecord>> GetAllInHierarchyOf(Guid id);
}
