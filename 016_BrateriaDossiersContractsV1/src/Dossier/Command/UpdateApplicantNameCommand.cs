using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Command;

/// <summary>
/// Command to update applicant name for a dossier
/// </summary>
public record UpdateApplicantNameCommand : IRequest
{
    /// <summary>
    /// Request body containing dossier ID and new applicant name
    /// </summary>
    [Required]
    [JsonPropertyName("dossier")]
    public UpdateApplicantNameRequestDto Dossier { get; set; } = null!;
}
