/*
 * Process state for finalizing; its overrides return true for ToFailure, ToError and ToFinished,
 * and also for ToFinalizing, so it accepts a transition to its own state.
 */
using Brateria.Dossiers.Domain.Abstractions;
using System.Threading.Tasks;

namespace Brateria.Dossiers.Domain.States.ProcessStates;

public class FinalizingProcessState : BaseDocumentState
{
    protected override async Task<bool> ToFailure() => await Task.FromResult(true);
    protected override async Task<bool> ToError() => await Task.FromResult(true);
    protected override async Task<bool> ToFinished() => await Task.FromResult(true);
    protected override async Task<bool> ToFinalizing() => await Task.FromResult(true);
}
