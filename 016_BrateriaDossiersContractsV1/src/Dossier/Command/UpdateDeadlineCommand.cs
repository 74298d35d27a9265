using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Command;

/// <summary>
/// Command to update dossier deadline calculation base and working calendar.
/// </summary>
public record UpdateDeadlineCommand : IRequest
{
    /// <summary>
    /// Request body containing deadline update details.
    /// </summary>
    [Required]
    [JsonPropertyName("dossier")]
    public UpdateDeadlineRequestDto Dossier { get; set; } = null!;
}
