/*
 * Translates a contract-side document state into the domain enum member of the same name, one to
 * one, for thirteen named states. Any other value, such as an integer cast to the enum that
 * matches no member, ends in NotSupportedException instead of passing through.
 * DocumentStateCreator covers the same members in the reverse direction, so a new state needs an
 * arm in both classes.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using DocumentState = Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState;

namespace Brateria.Dossiers.V1.Document.Creators;

[ScopedLifetime]
public class CreateDocumentStateCreator
    : ICreator<DocumentState, Domain.Enums.DocumentState>
{
    public ValueTask<Domain.Enums.DocumentState> CreateAsync(DocumentState source)
    {
        // Arms match by member name rather than numeric value, so the two enums may number their
        // members differently without breaking this map.
        var state = source switch
        {
            DocumentState.New =>
                Domain.Enums.DocumentState.New,
            DocumentState.Saved =>
                Domain.Enums.DocumentState.Saved,
            DocumentState.Processing =>
                Domain.Enums.DocumentState.Processing,
            DocumentState.ValidationReady =>
                Domain.Enums.DocumentState.ValidationReady,
            DocumentState.Locked =>
                Domain.Enums.DocumentState.Locked,
            DocumentState.Anonymized =>
                Domain.Enums.DocumentState.Anonymized,
            DocumentState.Validating =>
                Domain.Enums.DocumentState.Validating,
            DocumentState.Finalizing =>
                Domain.Enums.DocumentState.Finalizing,
            DocumentState.Queued =>
                Domain.Enums.DocumentState.Queued,
            DocumentState.ImportPending =>
                Domain.Enums.DocumentState.ImportPending,
            DocumentState.Saving =>
                Domain.Enums.DocumentState.Saving,
            DocumentState.Error =>
                Domain.Enums.DocumentState.Error,
            DocumentState.Failure =>
                Domain.Enums.DocumentState.Failure,
            _ =>
                throw new NotSupportedException($"DocumentState {source} is unknown")
        };
        
        // The result is known synchronously, so it is wrapped in a completed ValueTask without
        // allocating a Task.
        return new(state);
    }
}
