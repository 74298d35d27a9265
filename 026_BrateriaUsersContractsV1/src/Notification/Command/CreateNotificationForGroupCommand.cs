/*
 * Command body for a notification sent to the members of a group; it returns nothing.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Users.Contracts.V1.Notification.Dto;
using MediatR;

namespace Brateria.Users.Contracts.V1.Notification.Command;

public record CreateNotificationForGroupCommand : IRequest
{
    /// <summary>
    /// The group id, message, type, time stamp and optional role filter all sit inside this object.
    /// </summary>
    [Required]
    [JsonPropertyName("notification")]
    public CreateNotificationForGroupRequestDto? Notification { get; set; }
}
