/*
 * Carries an external user Guid and an external tenant Guid; both are nullable, so Required marks
 * either missing value invalid.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Files.Contracts.V1.User.Dto;

public record CreateUserRequestDto
{
    [Required]
    [JsonPropertyName("externalUserId")]
    public Guid? ExternalUserId { get; set; }
    
    [Required]
    [JsonPropertyName("externalTenantId")]
    public Guid? ExternalTenantId { get; set; }
}
