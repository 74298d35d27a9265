/*
 * Document state for a document ready for validation; ToValidating is its only override, and it
 * returns true.
 */
using Brateria.Dossiers.Domain.Abstractions;
using System.Threading.Tasks;

namespace Brateria.Dossiers.Domain.States.DocumentStates;

public class ValidationReadyDocumentState : BaseDocumentState
{
    protected override async Task<bool> ToValidating() => await Task.FromResult(true);
}
