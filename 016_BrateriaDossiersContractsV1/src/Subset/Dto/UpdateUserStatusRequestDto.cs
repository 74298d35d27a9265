/*
 * Carries a subset id and a user status key as nullable Guids under [Required], serving as the
 * "subset" payload of UpdateUserStatusCommand.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Subset.Dto;

public record UpdateUserStatusRequestDto
{
    [Required]
    [JsonPropertyName("subsetId")]
    public Guid? SubsetId { get; set; }

    [Required]
    [JsonPropertyName("userStatusKey")]
    public Guid? UserStatusKey { get; set; }
}
