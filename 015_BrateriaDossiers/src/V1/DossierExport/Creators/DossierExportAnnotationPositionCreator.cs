/*
 * Converts an integer into an annotation position enum, and falls back to the enum's default
 * (zero) value when the integer matches no defined member, so unknown input never throws.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.DossierExport.Enums;

namespace Brateria.Dossiers.V1.DossierExport.Creators;

[ScopedLifetime]
public class DossierExportAnnotationPositionCreator : ICreator<int, DossierExportAnnotationPosition>
{
    public ValueTask<DossierExportAnnotationPosition> CreateAsync(int source)
        => new(Enum.IsDefined(typeof(DossierExportAnnotationPosition), source)
            ? (DossierExportAnnotationPosition)source
            : default(DossierExportAnnotationPosition));
}
