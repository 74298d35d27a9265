/*
 * Delete-group request by external GUID; the GUID is non-nullable, so Required never sees it as
 * missing.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Group.Dto;

public record DeleteGroupRequestDto
{
    [Required]
    [JsonPropertyName("externalGroupId")]
    public Guid ExternalGroupId { get; set; }
}
