using MediatR;
using Brateria.DossierManager.Contracts.V1.User.Dto;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.User.Command;

/// <summary>
/// Command to create a new group (or update an existing one).
/// </summary>
public record CreateGroupCommand : IRequest<CreateGroupResponseDto>
{
    /// <summary>
    /// The group to create.
    /// </summary>
    [Required]
    [JsonPropertyName("group")]
    public CreateGroupRequestDto Group { get; set; } = null!;
}
