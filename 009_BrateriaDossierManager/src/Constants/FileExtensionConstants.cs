/*
 * Lists the extensions treated as archives, with the .eml and .msg email formats included.
 */
namespace Brateria.DossierManager.Constants;
internal sealed class FileExtensionConstants
{
    internal static readonly string[] ArchiveFileTypes = new[] { ".zip", ".7z", ".rar", ".eml", ".msg" };
}
