/*
 * Carries one external tenant Guid; it is nullable, so Required marks a missing value invalid.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Files.Contracts.V1.Tenant.Dto;

public record CreateTenantRequestDto
{
    [Required]
    [JsonPropertyName("externalTenantId")]
    public Guid? ExternalTenantId { get; set; }
}
