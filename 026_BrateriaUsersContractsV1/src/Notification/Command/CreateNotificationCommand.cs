/*
 * Command body for one notification to one user; the response carries the id of the created
 * notification.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Users.Contracts.V1.Notification.Dto;
using MediatR;

namespace Brateria.Users.Contracts.V1.Notification.Command;

public record CreateNotificationCommand : IRequest<CreateNotificationResponseDto>
{
    /// <summary>
    /// Nullable despite Required, so the value can still be null at run time.
    /// </summary>
    [Required]
    [JsonPropertyName("notification")]
    public CreateNotificationRequestDto? Notification { get; set; }
}
