/*
 * Folder names, in Dutch, for the original, intermediate and anonymized sets of inventory files.
 */
namespace Brateria.Dossiers.Constants;

public static class InventoryConstants
{
    public const string OriginalFolderName = "Origineel";
    public const string IntermediateFolderName = "Tussentijds";
    public const string AnonymizedFolderName = "Geanonimiseerd";
}
