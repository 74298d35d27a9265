/*
 * Process state awaiting import; its overrides return true for ToNew and for ToImportPending, its
 * own state.
 */
using Brateria.Dossiers.Domain.Abstractions;
using System.Threading.Tasks;

namespace Brateria.Dossiers.Domain.States.ProcessStates;

public class ImportPendingProcessState : BaseDocumentState
{
    protected override async Task<bool> ToNew() => await Task.FromResult(true);
    protected override async Task<bool> ToImportPending() => await Task.FromResult(true);
}
