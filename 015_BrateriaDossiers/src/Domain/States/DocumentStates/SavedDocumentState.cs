/*
 * Document state for a saved document; ToValidating is its only override, and it returns true.
 */
using Brateria.Dossiers.Domain.Abstractions;
using System.Threading.Tasks;

namespace Brateria.Dossiers.Domain.States.DocumentStates;

public class SavedDocumentState : BaseDocumentState
{
    protected override async Task<bool> ToValidating() => await Task.FromResult(true);
}
