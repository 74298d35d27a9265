/*
 * Contract that queries SeqEvent entries with a filter string, optionally from a start timestamp
 * onward.
 */
using Brateria.Dossiers.Services;

namespace Brateria.Dossiers.Abstractions;

public interface ISeqService
{
    Task<List<SeqEvent>> GetSeqEventsByFilterAsync(string filter, DateTime? fromTimestamp = null);
}
