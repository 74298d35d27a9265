using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.DossierExport.Dto;
using MediatR;

namespace Brateria.Dossiers.Contracts.V1.DossierExport.Query;

/// <summary>
/// A given VirtualTenantId is used instead of the caller's.
/// </summary>
public record GetDossierExportProcessingQuery : IRequest<GetDossierExportProcessingResponseDto>
{
    [Required]
    [JsonPropertyName("exportId")]
    public Guid ExportId { get; set; }

    [JsonPropertyName("virtualTenantId")]
    public Guid? VirtualTenantId { get; set; }
}
