using MediatR;
using Brateria.DossierManager.Contracts.V1.User.Dto;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.User.Command;

/// <summary>
/// Command to create a new user (or update an existing one).
/// </summary>
public record CreateUserCommand : IRequest<CreateUserResponseDto>
{
    /// <summary>
    /// The user to create.
    /// </summary>
    [Required]
    [JsonPropertyName("user")]
    public CreateUserRequestDto User { get; set; } = null!;
}
