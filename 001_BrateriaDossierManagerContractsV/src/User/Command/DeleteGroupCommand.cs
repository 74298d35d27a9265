using MediatR;
using Brateria.DossierManager.Contracts.V1.User.Dto;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.User.Command;

/// <summary>
/// Command to delete a group.
/// </summary>
public record DeleteGroupCommand : IRequest<DeleteGroupResponseDto>
{
    /// <summary>
    /// The group to delete.
    /// </summary>
    [Required]
    [JsonPropertyName("group")]
    public DeleteGroupRequestDto Group { get; set; } = null!;
}
