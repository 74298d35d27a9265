/*
 * Declares per-dossier log storage: reading the last log or logs up to an optional count,
 * inserting a batch, and deleting them all.
 */
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Domain.Abstractions
{
    public interface IDossierLoggingRepository
    {
        Task<Log> GetLastLog(int dossierId);
        Task InsertLogs(int dossierId, List<Log> logs);
        Task<List<Log>> GetLogs(int dossierId, int? count = null);
        Task DeleteLogs(int dossierId);
    }
}
