using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.V1.Document.Creators;

/// <summary>
/// Represents a creator that resolves and returns the corresponding <see cref="StateType"/> for a given <see cref="DocumentState"/>.
/// </summary>
[ScopedLifetime]
public class DocumentStateTypeCreator : ICreator<DocumentState, StateType>
{
    /// <summary>
    /// Asynchronously creates a <see cref="StateType"/> based on the provided <see cref="DocumentState"/>.
    /// </summary>
    /// <param name="source">The source `DocumentState` used to determine the corresponding `StateType`. Must be one of the predefined enum values.</param>
    /// <returns>A <see cref="ValueTask{StateType}"/> representing the asynchronous operation, containing the mapped <see cref="StateType"/> for the given <see cref="DocumentState"/>.</returns>
    /// <exception cref="NotSupportedException">Thrown if the provided <see cref="DocumentState"/> is not recognized or supported by the mapping logic.</exception>
    public ValueTask<StateType> CreateAsync(DocumentState source)
    {
        // Five stored states map to DocumentState, six in-flight states to ProcessState, and Error
        // and Failure to ErrorState. Any enum value not listed here, including one added to
        // DocumentState later, reaches the discard arm and throws, so new states must be added
        // here.
        return source switch
        {
            DocumentState.New => ValueTask.FromResult(StateType.DocumentState),
            DocumentState.Saved => ValueTask.FromResult(StateType.DocumentState),
            DocumentState.ValidationReady => ValueTask.FromResult(StateType.DocumentState),
            DocumentState.Locked => ValueTask.FromResult(StateType.DocumentState),
            DocumentState.Anonymized => ValueTask.FromResult(StateType.DocumentState),
            DocumentState.Processing => ValueTask.FromResult(StateType.ProcessState),
            DocumentState.Validating => ValueTask.FromResult(StateType.ProcessState),
            DocumentState.Finalizing => ValueTask.FromResult(StateType.ProcessState),
            DocumentState.Queued => ValueTask.FromResult(StateType.ProcessState),
            DocumentState.ImportPending => ValueTask.FromResult(StateType.ProcessState),
            DocumentState.Saving => ValueTask.FromResult(StateType.ProcessState),
            DocumentState.Error => ValueTask.FromResult(StateType.ErrorState),
            DocumentState.Failure => ValueTask.FromResult(StateType.ErrorState),
            _ => throw new NotSupportedException($"DocumentState {source} is unknown")
        };
    }
}
