/*
 * Export file-name setting as it is read back. Here Separator is a char, while the create request
 * takes a FileNameSeparator enum. TemplateMapping is a string dictionary, while the create request
 * sends it as JSON text.
 */
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Enums;

namespace Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Dto;

public record GetExportFileNameSettingResponseDto
{
    [JsonPropertyName("separator")]
    public char Separator { get; set; }

    [JsonPropertyName("partsMapping")]
    public FileNameParts PartsMapping { get; set; }

    [JsonPropertyName("templateMapping")]
    public Dictionary<string, string>? TemplateMapping { get; set; }

    [JsonPropertyName("prefix")]
    public string? Prefix { get; set; }

    [JsonPropertyName("suffix")]
    public string? Suffix { get; set; }
}
