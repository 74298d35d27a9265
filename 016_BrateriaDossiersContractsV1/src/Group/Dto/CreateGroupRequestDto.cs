/*
 * Create-group request; the nullable GUID lets Required reject an absent id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Group.Dto;

public record CreateGroupRequestDto
{
    [Required]
    [JsonPropertyName("externalGroupId")]
    public Guid? ExternalGroupId { get; set; }
}
