/*
 * Process state for saving; its overrides return true for ToSaved, ToValidationReady and ToSaving,
 * the last being a transition to its own state.
 */
using Brateria.Dossiers.Domain.Abstractions;
using System.Threading.Tasks;

namespace Brateria.Dossiers.Domain.States.ProcessStates;

public class SavingProcessState : BaseDocumentState
{
    protected override async Task<bool> ToSaved() => await Task.FromResult(true);
    protected override async Task<bool> ToValidationReady() => await Task.FromResult(true);
    protected override async Task<bool> ToSaving() => await Task.FromResult(true);
}
