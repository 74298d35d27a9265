/*
 * The invalid file-name characters come from the running OS, so they may differ from the list in
 * the Dutch message.
 */
namespace Brateria.DossierManager.Constants;
internal static class IllegalCharacterConstants
{ 
    internal static readonly char[] IllegalFileNameChars = Path.GetInvalidFileNameChars();
        
    internal static readonly string IllegalCharactersMessage = "De bestandsnaam mag de volgende tekens niet bevatten: <, >, |, :, *, ?, \\, /";
}
