using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.DossierExport.Enums;
using Brateria.Files.Contracts.V1.Document.Enums;

namespace Brateria.DossierManager.V1.Dossier.Creators;

/// <summary>
/// Converts the caller's annotation position into the dossier export's by numeric cast; the
/// reverse of the Dossiers service's files annotation position creator.
/// </summary>
[ScopedLifetime]
public class ExportAnnotationPositionCreator : ICreator<AnnotationPosition, DossierExportAnnotationPosition>
{
    public ValueTask<DossierExportAnnotationPosition> CreateAsync(AnnotationPosition source)
    {
        return new ValueTask<DossierExportAnnotationPosition>((DossierExportAnnotationPosition)source);
    }
}
