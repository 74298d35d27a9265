using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.DossierExport.Dto;
using MediatR;

namespace Brateria.Dossiers.Contracts.V1.DossierExport.Query;

/// <summary>
/// The export is looked up in the caller's virtual tenant.
/// </summary>
public record GetDossierExportQuery : IRequest<GetDossierExportResponseDto>
{
    [Required]
    [JsonPropertyName("exportId")]
    public Guid ExportId { get; set; }
}
