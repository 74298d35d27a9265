/*
 * State the factory builds for DocumentState.Failure; it overrides exactly the same three
 * transitions as ErrorErrorState (ToQueued, ToValidationReady, ToSaved), each returning true.
 */
using Brateria.Dossiers.Domain.Abstractions;
using System.Threading.Tasks;

namespace Brateria.Dossiers.Domain.States.ErrorStates;

public class FailureErrorState : BaseDocumentState
{
    protected override async Task<bool> ToQueued() => await Task.FromResult(true);
    protected override async Task<bool> ToValidationReady() => await Task.FromResult(true);
    protected override async Task<bool> ToSaved() => await Task.FromResult(true);
}
