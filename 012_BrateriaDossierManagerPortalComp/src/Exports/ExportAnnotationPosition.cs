namespace Brateria.DossierManager.Portal.ComponentLibrary.Exports;

/// <summary>
/// Corner of the page where the document number is stamped.
/// </summary>
public enum ExportAnnotationPosition
{
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight,

    // The names the portal's export coordinator uses for the same corners.
    UpperLeft = TopLeft,
    UpperRight = TopRight,
    LowerLeft = BottomLeft,
    LowerRight = BottomRight
}
