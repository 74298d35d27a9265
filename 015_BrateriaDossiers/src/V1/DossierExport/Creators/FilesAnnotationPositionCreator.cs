/*
 * Converts an export annotation position to the Files position by a plain numeric cast, so both
 * enums must keep matching values, and the cast does not check that the value is defined.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.DossierExport.Enums;
using Brateria.Files.Contracts.V1.Document.Enums;

namespace Brateria.Dossiers.V1.DossierExport.Creators;

[ScopedLifetime]
public class FilesAnnotationPositionCreator : ICreator<DossierExportAnnotationPosition, AnnotationPosition>
{
    public ValueTask<AnnotationPosition> CreateAsync(DossierExportAnnotationPosition source)
    {
        return new ValueTask<AnnotationPosition>((AnnotationPosition)source);
    }
}
