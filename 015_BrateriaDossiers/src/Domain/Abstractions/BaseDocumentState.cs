/*
 * A base for document state objects in which TransitionTo dispatches the requested target state to
 * one protected hook per state. Every hook reports false by default, meaning the move is refused,
 * except moves to Error and Failure, which are always allowed. A subclass representing one state
 * overrides the hooks for the moves it permits and can add work before returning true.
 */
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.Domain.Abstractions;

public abstract class BaseDocumentState
{
    public virtual async Task<bool> TransitionTo(DocumentState targetState)
    {
        // Anonymized is routed to ToFinished; any enum value not listed here is refused without
        // calling a hook.
        return targetState switch
        {
            DocumentState.New => await ToNew(),
            DocumentState.ValidationReady => await ToValidationReady(),
            DocumentState.Saved => await ToSaved(),
            DocumentState.Locked => await ToLocked(),
            DocumentState.Anonymized => await ToFinished(),
            DocumentState.Error => await ToError(),
            DocumentState.Failure => await ToFailure(),
            DocumentState.Finalizing => await ToFinalizing(),
            DocumentState.Saving => await ToSaving(),
            DocumentState.Validating => await ToValidating(),
            DocumentState.ImportPending => await ToImportPending(),
            DocumentState.Processing => await ToProcessing(),
            DocumentState.Queued => await ToQueued(),
            _ => false,
        };
    }

    /// <summary>
    /// Default refusal; each hook down to ToSaving follows the same pattern and waits for a
    /// subclass override.
    /// </summary>
    protected virtual async Task<bool> ToNew()
    {
        return await Task.FromResult(false);
    }
    
    protected virtual async Task<bool> ToValidationReady()
     {
        return await Task.FromResult(false);
    }
    
    protected virtual async Task<bool> ToSaved()
    {
        return await Task.FromResult(false);
    }
    
    protected virtual async Task<bool> ToLocked()
    {
        return await Task.FromResult(false);
    }
    
    protected virtual async Task<bool> ToFinished()
    {
        return await Task.FromResult(false);
    }
    
    protected virtual async Task<bool> ToProcessing()
    {
        return await Task.FromResult(false);
    }
    
    protected virtual async Task<bool> ToValidating()
    {
        return await Task.FromResult(false);
    }
    
    protected virtual async Task<bool> ToFinalizing()
    {
        return await Task.FromResult(false);
    }
    
    protected virtual async Task<bool> ToQueued()
    {
        return await Task.FromResult(false);
    }

    protected virtual async Task<bool> ToImportPending()
    {
        return await Task.FromResult(false);
    }
    
    protected virtual async Task<bool> ToSaving()
    {
        return await Task.FromResult(false);
    }

    /// <summary>
    /// Error and Failure default to true so any state can fall into an error state without an
    /// override.
    /// </summary>
    protected virtual async Task<bool> ToError()
    {
        return await Task.FromResult(true);
    }

    protected virtual async Task<bool> ToFailure()
    {
        return await Task.FromResult(true);
    }
}
