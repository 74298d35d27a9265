namespace Brateria.Files.Constants;

/// <summary>
/// The same constants as Dossiers' and DossierManager's Constants/IllegalCharacterConstants.cs,
/// which are internal to those projects.
/// </summary>
internal static class IllegalCharacterConstants
{
    internal static readonly char[] IllegalFileNameChars = Path.GetInvalidFileNameChars();
    internal static readonly string IllegalCharactersMessage = "De bestandsnaam mag de volgende tekens niet bevatten: <, >, |, :, *, ?, \\, /";
}
