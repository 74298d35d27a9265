/*
 * Maps a Dossiers document state to the Files document state of the same name, covering thirteen
 * states, and returns it as an already completed ValueTask.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Document.Enums;
using Brateria.Files.Contracts.V1.Document.Enums;
using DocumentState = Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState;

namespace Brateria.Dossiers.V1.DossierExport.Creators;

[ScopedLifetime]
public class FileDocumentStateCreator : ICreator<DocumentState, Files.Contracts.V1.Document.Enums.DocumentState>
{
    public ValueTask<Files.Contracts.V1.Document.Enums.DocumentState> CreateAsync(DocumentState source)
    {
        // The match is by name, not by numeric value, so the two enums may number their members
        // differently. Any value without an arm throws NotSupportedException naming that value.
        // The Files state IsRemoved is never produced here, because the inventory item creator
        // sets it from the IsRemoved flag instead.
        var target = source switch
        {
            DocumentState.New => Files.Contracts.V1.Document.Enums.DocumentState.New,
            DocumentState.Processing => Files.Contracts.V1.Document.Enums.DocumentState.Processing,
            DocumentState.ValidationReady => Files.Contracts.V1.Document.Enums.DocumentState.ValidationReady,
            DocumentState.Validating => Files.Contracts.V1.Document.Enums.DocumentState.Validating,
            DocumentState.Saved => Files.Contracts.V1.Document.Enums.DocumentState.Saved,
            DocumentState.Finalizing => Files.Contracts.V1.Document.Enums.DocumentState.Finalizing,
            DocumentState.Anonymized => Files.Contracts.V1.Document.Enums.DocumentState.Anonymized,
            DocumentState.Error => Files.Contracts.V1.Document.Enums.DocumentState.Error,
            DocumentState.Failure => Files.Contracts.V1.Document.Enums.DocumentState.Failure,
            DocumentState.Queued => Files.Contracts.V1.Document.Enums.DocumentState.Queued,
            DocumentState.ImportPending => Files.Contracts.V1.Document.Enums.DocumentState.ImportPending,
            DocumentState.Locked => Files.Contracts.V1.Document.Enums.DocumentState.Locked,
            DocumentState.Saving => Files.Contracts.V1.Document.Enums.DocumentState.Saving,
            _ => throw new NotSupportedException($"DocumentState {source} is unknown")
        };
        return new ValueTask<Files.Contracts.V1.Document.Enums.DocumentState>(target);
    }
}
