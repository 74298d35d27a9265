/*
 * Maps the domain document state enum to the contract enum by member name for thirteen named
 * states, returning a completed ValueTask. It is the reverse of CreateDocumentStateCreator, and
 * both switches cover the same members, so a state converted there and back is unchanged. A value
 * without a named arm raises NotSupportedException with the value in the message.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using ContractsState = Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState;

namespace Brateria.Dossiers.V1.Document.Creators;

// ReSharper disable once ClassNeverInstantiated
[ScopedLifetime]
public class DocumentStateCreator
    : ICreator<Domain.Enums.DocumentState, ContractsState>
{
    public ValueTask<ContractsState> CreateAsync(Domain.Enums.DocumentState source)
    {
        // The arms are ordered differently from the reverse switch. That does not affect the
        // result, since each arm matches exactly one constant, but any new state needs an arm in
        // both classes.
        var documentState = source switch
        {
            Domain.Enums.DocumentState.New =>
                ContractsState.New,
            Domain.Enums.DocumentState.ValidationReady =>
                ContractsState.ValidationReady,
            Domain.Enums.DocumentState.Saved =>
                ContractsState.Saved,
            Domain.Enums.DocumentState.Locked =>
                ContractsState.Locked,
            Domain.Enums.DocumentState.Anonymized =>
                ContractsState.Anonymized,
            Domain.Enums.DocumentState.Queued =>
                ContractsState.Queued,
            Domain.Enums.DocumentState.Processing =>
                ContractsState.Processing,
            Domain.Enums.DocumentState.Saving =>
                ContractsState.Saving,
            Domain.Enums.DocumentState.ImportPending =>
                ContractsState.ImportPending,
            Domain.Enums.DocumentState.Finalizing =>
                ContractsState.Finalizing,
            Domain.Enums.DocumentState.Validating =>
                ContractsState.Validating,
            Domain.Enums.DocumentState.Error =>
                ContractsState.Error,
            Domain.Enums.DocumentState.Failure =>
                ContractsState.Failure,
            _ =>
                throw new NotSupportedException($"DocumentState {source} is unknown")
        };
        
        // Nothing here is asynchronous; the ValueTask wraps the result directly.
        return new(documentState);
    }
}
