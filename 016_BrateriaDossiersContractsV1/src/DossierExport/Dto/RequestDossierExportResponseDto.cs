/*
 * Reply to an export request, giving the new export's id and its status, both required in JSON.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.DossierExport.Enums;

namespace Brateria.Dossiers.Contracts.V1.DossierExport.Dto;

public record RequestDossierExportResponseDto
{
    [Required]
    [JsonPropertyName("exportId")]
    public required Guid ExportId { get; init; }

    [Required]
    [JsonPropertyName("status")]
    public required DossierExportStatus Status { get; init; }
}
