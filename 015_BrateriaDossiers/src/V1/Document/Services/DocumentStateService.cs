/*
 * Moves a document between states by asking a creator which kind of state the target is (document,
 * process or error), letting a state instance built from the document accept or refuse the move,
 * and writing the target into the field for that kind. A document-state move clears both the error
 * and process states. A process move clears only the error state, and an error move changes
 * nothing else. GetState reports the effective state, taking error first, then process, then the
 * document state. RecoverDocument clears both overlay states and turns Anonymized back into Saved.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Core.Exceptions;

namespace Brateria.Dossiers.V1.Document.Services;

[ScopedLifetime]
public class DocumentStateService : IDocumentStateService
{
    /// <summary>
    /// Maps a target state to its StateType, which picks the update branch in TransitionToState.
    /// </summary>
    private readonly ICreator<Domain.Enums.DocumentState, StateType> _stateTypeCreator;
    /// <summary>
    /// Builds the per-document state object whose TransitionTo decides whether a move is allowed.
    /// </summary>
    private readonly IDocumentStateInstanceFactory _documentStateInstanceFactory;

    public DocumentStateService(
        ICreator<Domain.Enums.DocumentState, StateType> stateTypeCreator,
        IDocumentStateInstanceFactory documentStateInstanceFactory)
    {
        _stateTypeCreator = stateTypeCreator;
        _documentStateInstanceFactory = documentStateInstanceFactory;
    }

    /// <inheritdoc />
    public async Task TransitionToState(Domain.Entities.Document document, Domain.Enums.DocumentState toState)
    {
        var stateType = await _stateTypeCreator.CreateAsync(toState);
        // The instance is built from the document before any field changes, so it judges the move
        // from the current state.
        var stateInstance = _documentStateInstanceFactory.Create(document);

        switch (stateType)
        {
            case StateType.DocumentState:
                await UpdateDocumentState(document, toState, stateInstance);
                break;
            case StateType.ProcessState:
                await UpdateProcessState(document, toState, stateInstance);
                break;
            case StateType.ErrorState:
                await UpdateErrorState(document, toState, stateInstance);
                break;
            default:
                // A StateType outside the three handled values throws before the document is
                // touched.
                throw new InvalidOperationException($"Unsupported state type: {stateType}");
        }
    }

    /// <inheritdoc />
    public async Task RecoverDocument(Domain.Entities.Document document)
    {
        // Recovery needs at least one of the two flags; a document with neither flag set throws
        // below.
        if (document.IsInError || document.IsProcessing)
        {
            // Both overlays are cleared together, so a document in error that also had a process
            // state loses both.
            document.ErrorState = document.ProcessState = null;
        }
        else
        {
            // With neither flag set, GetState falls through to document.State, so the message
            // reports the plain document state.
            var currentState = await GetState(document);
            throw new IllegalStateTransitionException(
                $"Cannot recover a document that is not in an error state or process state, for document: {document.Id}. The current state of the document is: {currentState}");
        }

        // Reset anonymized state back to saved after recovery
        if (document.State == Domain.Enums.DocumentState.Anonymized)
        {
            // This runs only after a successful clear, so an Anonymized document that was not in
            // error or processing throws above and stays Anonymized.
            document.State = Domain.Enums.DocumentState.Saved;
        }
    }

    private async Task UpdateDocumentState(Domain.Entities.Document document, Domain.Enums.DocumentState toState,
        Domain.Abstractions.BaseDocumentState stateInstance)
    {
        // When TransitionTo returns false, the document is left unchanged and the exception
        // reports the effective state from GetState.
        if (await stateInstance.TransitionTo(toState))
        {
            document.State = toState;
            // Entering a regular document state discards any error or process overlay.
            document.ErrorState = null;
            document.ProcessState = null;
        }
        else
        {
            var currentState = await GetState(document);
            throw new IllegalStateTransitionException(
                $"Cannot transition from state: {currentState} to state: {toState}, for document {document.Id}.");
        }
    }

    private async Task UpdateProcessState(Domain.Entities.Document document, Domain.Enums.DocumentState toState, Domain.Abstractions.BaseDocumentState stateInstance)
    {
        if (await stateInstance.TransitionTo(toState))
        {
            document.ProcessState = toState;
            // The document state is kept, so clearing the process state later falls back to it.
            document.ErrorState = null;
        }
        else
        {
            var currentState = await GetState(document);
            throw new IllegalStateTransitionException(
                $"Cannot transition from state: {currentState} to state: {toState}, for document {document.Id}.");
        }
    }

    private async Task UpdateErrorState(Domain.Entities.Document document, Domain.Enums.DocumentState toState, Domain.Abstractions.BaseDocumentState stateInstance)
    {
        if (await stateInstance.TransitionTo(toState))
        {
            // State and ProcessState stay as they were, so GetState shows them again once the
            // error is cleared.
            document.ErrorState = toState;
        }
        else
        {
            var currentState = await GetState(document);
            throw new IllegalStateTransitionException(
                $"Cannot transition from state: {currentState} to state: {toState}, for document {document.Id}.");

        }
    }

    /// <inheritdoc />
    public Task<Domain.Enums.DocumentState> GetState(Domain.Entities.Document? document)
    {
        // When the document is in an error we want to use error state before process and regualar state.
        if (document is {IsInError: true} && document.ErrorState.HasValue)
        {
            // Both the flag and a value are needed; for example, IsInError true with a null
            // ErrorState falls through to the process or document state.
            return Task.FromResult(document.ErrorState.Value);
        }

        // If document is processing next up is process state.
        if (document is {IsProcessing: true} && document.ProcessState.HasValue)
        {
            return Task.FromResult(document.ProcessState.Value);
        }

        // Lastly we use document state.
        return Task.FromResult(document.State);
    }
}
