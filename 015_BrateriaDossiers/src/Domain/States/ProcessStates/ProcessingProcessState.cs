/*
 * Process state for processing; its overrides return true for ToNew, ToValidationReady, ToSaving
 * and ToProcessing, the last being a transition to its own state.
 */
using Brateria.Dossiers.Domain.Abstractions;
using System.Threading.Tasks;

namespace Brateria.Dossiers.Domain.States.ProcessStates;

public class ProcessingProcessState : BaseDocumentState
{
    protected override async Task<bool> ToNew() => await Task.FromResult(true);
    protected override async Task<bool> ToValidationReady() => await Task.FromResult(true);
    protected override async Task<bool> ToSaving() => await Task.FromResult(true);
    protected override async Task<bool> ToProcessing() => await Task.FromResult(true);
}
