/*
 * Initial document state; its ToQueued and ToError overrides return true, and no other transition
 * method is overridden here.
 */
using Brateria.Dossiers.Domain.Abstractions;
using System.Threading.Tasks;

namespace Brateria.Dossiers.Domain.States.DocumentStates;

public class NewDocumentState : BaseDocumentState
{
    protected override async Task<bool> ToQueued() => await Task.FromResult(true);
    protected override async Task<bool> ToError() => await Task.FromResult(true);
}
