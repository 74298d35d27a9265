/*
 * Carries a group id and four nullable role flags; a flag left out of the JSON stays null, so
 * [Required] validation rejects it.
 */
namespace Brateria.Users.Contracts.V1.Group.Dto;

using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

public class UpdateGroupRequestDto
{
  /// <summary>
  /// A missing id deserializes to Guid.Empty, which still passes [Required].
  /// </summary>
  [Required]
  [JsonPropertyName("id")]
  public Guid Id { get; set; }

  [Required]
  [JsonPropertyName("isTenantAdministrator")]
  public bool? IsTenantAdministrator { get; set; }

  [Required]
  [JsonPropertyName("isTenantCoordinator")]
  public bool? IsTenantCoordinator { get; set; }

  [Required]
  [JsonPropertyName("isTenantHandler")]
  public bool? IsTenantHandler { get; set; }

  [Required]
  [JsonPropertyName("isReadOnly")]
  public bool? IsReadOnly { get; set; }
}
