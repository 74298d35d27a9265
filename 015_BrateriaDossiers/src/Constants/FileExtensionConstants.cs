/*
 * Groups file extensions by kind; ArchiveFileTypes holds both the zip-style and the email
 * extensions.
 */
namespace Brateria.Dossiers.Constants;

internal sealed class FileExtensionConstants
{
    public FileExtensionConstants() { }
    
    internal static readonly string[] ArchiveFileTypes = [ ".zip", ".7z", ".rar", ".eml", ".msg" ];
    
    internal static readonly string[] ZipFileTypes = [ ".zip", ".7z", ".rar" ];
    
    internal static readonly string[] EmailExtensions = [ ".eml", ".msg" ];
}
