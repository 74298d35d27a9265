/*
 * Lists archive file extensions, each lowercase with a leading dot.
 */
namespace Brateria.DossierManager.Portal.Core.Constants;

public sealed class FileExtensionConstants
{
    public static readonly string[] ArchiveFileTypes = [".zip", ".7z", ".rar"];
}
