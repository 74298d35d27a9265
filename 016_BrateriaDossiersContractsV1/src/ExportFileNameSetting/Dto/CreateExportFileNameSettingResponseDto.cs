/*
 * Response carrying the id of the setting that was created or replaced.
 */
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Dto;

public record CreateExportFileNameSettingResponseDto
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }
}
