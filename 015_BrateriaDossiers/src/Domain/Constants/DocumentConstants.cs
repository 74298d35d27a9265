namespace Brateria.Dossiers.Domain.Constants;

/// <summary>
/// Fixed texts written into a document's SystemNote; they are compared again later, so a change
/// here must not leave stored notes behind.
/// </summary>
public static class DocumentConstants
{
    /// <summary>
    /// The note set when a file name is longer than 150 characters.
    /// </summary>
    public const string FileNameTooLongMessage = "The file name is longer than 150 characters.";
}
