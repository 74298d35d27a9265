using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.IdPTenant.Dto;

/// <summary>
/// The identity provider id of the caller's virtual tenant.
/// </summary>
public record GetIdPIdResponseDto
{
    [Required]
    [JsonPropertyName("id")]
    public string? Id { get; set; }
}
