/*
 * State the factory builds for DocumentState.Error; its ToQueued, ToValidationReady and ToSaved
 * overrides return true, giving the error routes back into processing.
 */
using Brateria.Dossiers.Domain.Abstractions;
using System.Threading.Tasks;

namespace Brateria.Dossiers.Domain.States.ErrorStates;

public class ErrorErrorState : BaseDocumentState
{
    protected override async Task<bool> ToQueued() => await Task.FromResult(true);
    protected override async Task<bool> ToValidationReady() => await Task.FromResult(true);
    protected override async Task<bool> ToSaved() => await Task.FromResult(true);
}
