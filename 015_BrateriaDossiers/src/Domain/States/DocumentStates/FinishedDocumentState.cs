/*
 * Document state that DocumentStateInstanceFactory builds for DocumentState.Anonymized; its
 * ToLocked and ToValidating overrides return true.
 */
using Brateria.Dossiers.Domain.Abstractions;
using System.Threading.Tasks;

namespace Brateria.Dossiers.Domain.States.DocumentStates;

public class FinishedDocumentState : BaseDocumentState
{
    protected override async Task<bool> ToLocked() => await Task.FromResult(true);
    protected override async Task<bool> ToValidating() => await Task.FromResult(true);
}
