using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.User.Dto;

/// <summary>
/// A user as the dossiers service knows it (an assigned user of a dossier); not the users
/// service's UserResponseDto.
/// </summary>
public record UserResponseDto
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("externalId")]
    public Guid ExternalId { get; set; }

    [JsonPropertyName("tenantId")]
    public int TenantId { get; set; }
}
