/*
 * Names the corner for an export annotation, numbered 0 to 3 in declaration order.
 */
namespace Brateria.Dossiers.Contracts.V1.DossierExport.Enums;

public enum DossierExportAnnotationPosition
{
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight
}
