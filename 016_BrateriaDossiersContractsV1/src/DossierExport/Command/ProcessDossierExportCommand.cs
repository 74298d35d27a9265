/*
 * MediatR command naming one export by its id, serialized as exportId, whose handler answers with
 * the produced file's name, size and part layout.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.DossierExport.Dto;

namespace Brateria.Dossiers.Contracts.V1.DossierExport.Command;

public record ProcessDossierExportCommand : IRequest<ProcessDossierExportResponseDto>
{
    [Required]
    [JsonPropertyName("exportId")]
    public required Guid ExportId { get; init; }
}
