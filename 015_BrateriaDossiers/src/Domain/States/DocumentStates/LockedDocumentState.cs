/*
 * Document state for a locked document; its ToFinished and ToValidating overrides both return
 * true, and no other transition method is overridden here.
 */
using Brateria.Dossiers.Domain.Abstractions;
using System.Threading.Tasks;

namespace Brateria.Dossiers.Domain.States.DocumentStates;

public class LockedDocumentState : BaseDocumentState
{
    protected override async Task<bool> ToFinished() => await Task.FromResult(true);
    protected override async Task<bool> ToValidating() => await Task.FromResult(true);
}
