using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Document.Enums;
using Brateria.Files.Contracts.V1.Document.Enums;
using DocumentState = Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState;

namespace Brateria.Dossiers.V1.DossierExport.Creators;

/// <summary>
/// Maps the dossier document state to the file service's state by name. States not listed throw
/// NotSupportedException rather than passing through.
/// </summary>
[ScopedLifetime]
public class FileDocumentStateCreator : ICreator<DocumentState, Files.Contracts.V1.Document.Enums.DocumentState>
{
    public ValueTask<Files.Contracts.V1.Document.Enums.DocumentState> CreateAsync(DocumentState source)
    {
        // A new member in either enum needs a case here, or converting it fails at runtime. Member
        // names on both sides must match the arms exactly.
        var target = source switch
        {
            DocumentState.AnalysisFailed => Files.Contracts.V1.Document.Enums.DocumentState.AnalysisFailed,
            DocumentState.ExportFailed => Files.Contracts.V1.Document.Enums.DocumentState.ExportFailed,
            DocumentState.ImportFailed => Files.Contracts.V1.Document.Enums.DocumentState.ImportFailed,
            DocumentState.PropertyDerivingFailed => Files.Contracts.V1.Document.Enums.DocumentState.PropertyDerivingFailed,
            DocumentState.SubsetDerivingFailed => Files.Contracts.V1.Document.Enums.DocumentState.SubsetDerivingFailed,
            DocumentState.AlreadyExists => Files.Contracts.V1.Document.Enums.DocumentState.AlreadyExists,
            DocumentState.Removed => Files.Contracts.V1.Document.Enums.DocumentState.Removed,
            DocumentState.Resolved => Files.Contracts.V1.Document.Enums.DocumentState.Resolved,
            DocumentState.BatchDownloadFailed => Files.Contracts.V1.Document.Enums.DocumentState.BatchDownloadFailed,
            DocumentState.UnpackFailed => Files.Contracts.V1.Document.Enums.DocumentState.UnpackFailed,
            DocumentState.SharePointContentyRetrievalFailed => Files.Contracts.V1.Document.Enums.DocumentState.SharePointContentyRetrievalFailed,
            DocumentState.SharePointManagementFailed => Files.Contracts.V1.Document.Enums.DocumentState.SharePointManagementFailed,
            DocumentState.SharePointUploadFailed => Files.Contracts.V1.Document.Enums.DocumentState.SharePointUploadFailed,
            _ => throw new NotSupportedException($"DocumentState {source} is unknown")
        };
        return new ValueTask<Files.Contracts.V1.Document.Enums.DocumentState>(target);
    }
}
