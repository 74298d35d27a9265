/*
 * The user id and tenant id for an assignment to a tenant.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.User.Dto;

public record AssignUserToTenantRequestDto
{
    /// <summary>
    /// Both ids are non-nullable Guids, so Required does not catch a missing key; it becomes
    /// Guid.Empty.
    /// </summary>
    [Required]
    [JsonPropertyName("userId")]
    public Guid UserId { get; set; }

    [Required]
    [JsonPropertyName("tenantId")]
    public Guid TenantId { get; set; }
}
