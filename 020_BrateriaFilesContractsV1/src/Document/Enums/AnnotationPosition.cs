namespace Brateria.Files.Contracts.V1.Document.Enums;


/// <summary>
/// Without a string converter this serializes as 0 to 3, so reordering changes values.
/// </summary>
public enum AnnotationPosition
{
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight
}
