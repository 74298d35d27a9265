using System.Globalization;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Dto;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Enums;

namespace Brateria.Files.Helpers;

/// <summary>
/// Builds the path of an exported file from the dossier's export file name setting: the chosen
/// parts in the order prefix, document number, document id, file name, suffix, joined by the
/// separator, with the extension of the original file name (the portal's preview shows the same
/// name). The file-copy step and the annotation step both call this, so they find the same file.
/// </summary>
internal static class ExportFileNameBuilder
{
    /// <summary>
    /// The portal's defaults, used when the dossier has no setting stored.
    /// </summary>
    private const FileNameParts DefaultParts = FileNameParts.DocNumber | FileNameParts.Id | FileNameParts.FileName;
    private const char DefaultSeparator = '_';

    /// <summary>
    /// The template mapping key of the document id part; its value holds "{value}" where the id
    /// goes, e.g. "ID{value}".
    /// </summary>
    private const string IdTemplateKey = "Id";
    private const string ValuePlaceholder = "{value}";

    public static string Build(string folder, GetExportFileNameSettingResponseDto? setting, int? index, int? dossierDocumentId, string fileName)
    {
        var parts = setting?.PartsMapping ?? DefaultParts;
        var separator = setting?.Separator ?? DefaultSeparator;

        var names = new List<string>();

        if (parts.HasFlag(FileNameParts.Prefix))
            names.Add(setting?.Prefix ?? string.Empty);

        if (parts.HasFlag(FileNameParts.DocNumber))
            names.Add(index?.ToString(CultureInfo.InvariantCulture) ?? string.Empty);

        if (parts.HasFlag(FileNameParts.Id))
        {
            var id = dossierDocumentId?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            names.Add(setting?.TemplateMapping is { } mapping && mapping.TryGetValue(IdTemplateKey, out var template)
                ? template.Replace(ValuePlaceholder, id, StringComparison.Ordinal)
                : id);
        }

        if (parts.HasFlag(FileNameParts.FileName))
            names.Add(Path.GetFileNameWithoutExtension(fileName));

        if (parts.HasFlag(FileNameParts.Suffix))
            names.Add(setting?.Suffix ?? string.Empty);

        return Path.Combine(folder, string.Join(separator, names) + Path.GetExtension(fileName));
    }
}
