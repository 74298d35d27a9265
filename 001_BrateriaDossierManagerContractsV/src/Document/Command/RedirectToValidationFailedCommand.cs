using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.DossierManager.Contracts.V1.Document.Dto;

namespace Brateria.DossierManager.Contracts.V1.Document.Command;

/// <summary>
/// Command model to redirect to the failed validation.
/// </summary>
public record RedirectToValidationFailedCommand : IRequest<RedirectToValidationFailedResponseDto>
{
    /// <summary>
    /// Id of dossier.
    /// </summary>
    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }

    /// <summary>
    /// Id of document group.
    /// </summary>
    [Required]
    [JsonPropertyName("groupId")]
    public Guid? GroupId { get; set; }
}
