using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Command;

/// <summary>
/// Command to update dossier user status
/// </summary>
public record UpdateUserStatusCommand : IRequest
{
    /// <summary>
    /// Request body containing dossier ID and new user status ID
    /// </summary>
    [Required]
    [JsonPropertyName("dossier")]
    public UpdateUserStatusRequestDto Dossier { get; set; } = null!;
}
