namespace Brateria.Files.Contracts.V1.Document.Enums;


/// <summary>
/// Without a string converter this serializes as 0 to 3, so reordering changes values.
/// </summary>
public enum AnnotationPosition
{
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight,

    // The names the Files service uses for the same corners, and for where page numbers go:
    // the footer (bottom right) unless the annotation is there, then the header (top right).
    LeftTop = TopLeft,
    RightTop = TopRight,
    LeftBottom = BottomLeft,
    RightBottom = BottomRight,
    Footer = BottomRight,
    Header = TopRight,

    // The names the portal uses for the same corners; Right is its default (bottom right).
    UpperLeft = TopLeft,
    UpperRight = TopRight,
    LowerLeft = BottomLeft,
    LowerRight = BottomRight,
    Right = BottomRight
}
