using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Command;

/// <summary>
/// Command to update dossier name
/// </summary>
public record UpdateDossierNameCommand : IRequest
{
    /// <summary>
    /// Request body containing dossier ID and new dossier name
    /// </summary>
    [Required]
    [JsonPropertyName("dossier")]
    public UpdateDossierNameRequestDto Dossier { get; set; } = null!;
}
