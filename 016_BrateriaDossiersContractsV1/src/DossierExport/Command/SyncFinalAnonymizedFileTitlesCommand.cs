/*
 * MediatR command with no result, naming a dossier and the ids of its selected documents.
 */
using MediatR;

namespace Brateria.Dossiers.Contracts.V1.DossierExport.Command;

public record SyncFinalAnonymizedFileTitlesCommand : IRequest
{
    public int DossierId { get; set; }

    /// <summary>
    /// Null until a caller assigns it; null! only silences the nullability warning.
    /// </summary>
    public IEnumerable<Guid> SelectedDocuments { get; set; } = null!;
}
