/*
 * Process state for a queued document; its overrides return true for ToFailure, ToNew,
 * ToProcessing and ToQueued, the last being a transition to its own state.
 */
using Brateria.Dossiers.Domain.Abstractions;
using System.Threading.Tasks;

namespace Brateria.Dossiers.Domain.States.ProcessStates;

public class QueuedProcessState : BaseDocumentState
{
    protected override async Task<bool> ToFailure() => await Task.FromResult(true);
    protected override async Task<bool> ToNew() => await Task.FromResult(true);
    protected override async Task<bool> ToProcessing() => await Task.FromResult(true);
    protected override async Task<bool> ToQueued() => await Task.FromResult(true);
}
