/*
 * Contract that composes log entries for a dossier, optionally limited by a start timestamp, or
 * composes and inserts them in one call.
 */
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Abstractions;

public interface IFunctionalLoggingService
{
    Task<List<Log>> ComposeLogs(int dossierId, DateTime? fromTimestamp = null);
    Task ComposeAndInsert(int dossierId);
}
