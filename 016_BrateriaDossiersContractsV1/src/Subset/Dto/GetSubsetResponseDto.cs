using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Subset.Dto;
/// <summary>
/// Id, SubsetName, CreatedAt and UserStatusKey are [Required] and nullable so a missing value stays
/// null rather than a default. Comment and Tags may be null, which clients should treat as absent.
/// </summary>
public record GetSubsetResponseDto
{
    /// <summary>
    /// The unique identifier of the subset
    /// </summary>
    [Required]
    [JsonPropertyName("id")]
    public Guid? Id { get; set; }

    /// <summary>
    /// The name of the subset
    /// </summary>
    [Required]
    [JsonPropertyName("subsetName")]
    public string? SubsetName { get; set; }

    /// <summary>
    /// The date and time of the subset creation
    /// </summary>
    [Required]
    [JsonPropertyName("createdAt")]
    public DateTime? CreatedAt { get; set; }

    /// <summary>
    /// The user status of the subset
    /// </summary>
    [Required]
    [JsonPropertyName("userStatusKey")]
    public Guid? UserStatusKey { get; set; }

    /// <summary>
    /// The comment associated with the subset
    /// </summary>
    [JsonPropertyName("comment")]
    public string? Comment { get; set; }

    /// <summary>
    /// The tags associated with the subset
    /// </summary>
    [JsonPropertyName("tags")]
    public string[]? Tags { get; set; }
}
