/*
 * Describes one group as returned to callers: its name, identifiers and four role flags, each
 * under a camelCase JSON name.
 */
namespace Brateria.Users.Contracts.V1.Group.Dto;

using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

public class GetGroupResponseDto
{
  [Required]
  [JsonPropertyName("name")]
  public string Name { get; set; } = null!;

  [Required]
  [JsonPropertyName("groupId")]
  public Guid GroupId { get; set; }

  /// <summary>
  /// Unlike Name, which only defaults to null!, the `required` modifier makes every object
  /// initializer set ExternalId at compile time.
  /// </summary>
  [Required]
  [JsonPropertyName("externalId")]
  public required string ExternalId { get; set; }

  [Required]
  [JsonPropertyName("idpTenantId")]
  public Guid IdpTenantId { get; set; }

  /// <summary>
  /// A non-nullable bool always holds a value, so [Required] passes even when the JSON key is
  /// absent, and the flag then reads false.
  /// </summary>
  [Required]
  [JsonPropertyName("isTenantAdministrator")]
  public bool IsTenantAdministrator { get; set; }

  [Required]
  [JsonPropertyName("isTenantCoordinator")]
  public bool IsTenantCoordinator { get; set; }

  [Required]
  [JsonPropertyName("isTenantHandler")]
  public bool IsTenantHandler { get; set; }

  [Required]
  [JsonPropertyName("isReadOnly")]
  public bool IsReadOnly { get; set; }
}
