using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Dto;
using MediatR;

namespace Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Command;

/// <summary>
/// Creates the dossier's setting, or replaces the one it has.
/// </summary>
public record CreateExportFileNameSettingCommand : IRequest<CreateExportFileNameSettingResponseDto>
{
    [Required]
    [JsonPropertyName("exportFileNameSetting")]
    public CreateExportFileNameSettingRequestDto ExportFileNameSetting { get; set; } = null!;
}
