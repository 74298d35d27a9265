/*
 * Process state for validating; its overrides return true for ToFinalizing, ToSaving and
 * ToValidating, the last being a transition to its own state.
 */
using Brateria.Dossiers.Domain.Abstractions;
using System.Threading.Tasks;

namespace Brateria.Dossiers.Domain.States.ProcessStates;

public class ValidatingProcessState : BaseDocumentState
{
    protected override async Task<bool> ToFinalizing() => await Task.FromResult(true);
    protected override async Task<bool> ToSaving() => await Task.FromResult(true);
    protected override async Task<bool> ToValidating() => await Task.FromResult(true);
}
