/*
 * Contract that asynchronously creates records for a read-only collection of documents.
 */
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Abstractions;

public interface IDocumentRecordService
{
    Task CreateRecords(IReadOnlyCollection<Document> documents);
}
