using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Enums;

namespace Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Dto;

/// <summary>
/// TemplateMapping is a JSON object of strings; text that is not valid JSON is stored as an empty object.
/// </summary>
public record CreateExportFileNameSettingRequestDto
{
    [Required]
    [JsonPropertyName("dossierId")]
    public int DossierId { get; set; }

    [Required]
    [JsonPropertyName("separator")]
    public FileNameSeparator Separator { get; set; }

    [Required]
    [JsonPropertyName("partsMapping")]
    public FileNameParts PartsMapping { get; set; }

    [JsonPropertyName("templateMapping")]
    public string TemplateMapping { get; set; } = null!;

    [JsonPropertyName("prefix")]
    public string? Prefix { get; set; }

    [JsonPropertyName("suffix")]
    public string? Suffix { get; set; }
}
