/*
 * Lists the separators placed between file-name parts; numbering starts at 1, so zero is
 * undefined.
 */
namespace Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Enums;

public enum FileNameSeparator
{
    Underscore = 1,
    Dash = 2
}
