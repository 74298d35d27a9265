/*
 * The external user id and tenant id of a user to create; both are nullable so that [Required]
 * reports either one missing, while Guid.Empty still passes.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.User.Dto;

public record CreateUserRequestDto
{
    [Required]
    [JsonPropertyName("externalUserId")]
    public Guid? ExternalUserId { get; set; }

    [Required]
    [JsonPropertyName("externalTenantId")]
    public Guid? ExternalTenantId { get; set; }
}
