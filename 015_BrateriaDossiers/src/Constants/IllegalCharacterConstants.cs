/*
 * Holds the platform's invalid file name characters together with a fixed Dutch message listing
 * forbidden characters.
 */
namespace Brateria.Dossiers.Constants;

internal static class IllegalCharacterConstants
{
    internal static readonly char[] IllegalFileNameChars = Path.GetInvalidFileNameChars();
    internal static readonly string IllegalCharactersMessage = "De bestandsnaam mag de volgende tekens niet bevatten: <, >, |, :, *, ?, \\, /";
}
