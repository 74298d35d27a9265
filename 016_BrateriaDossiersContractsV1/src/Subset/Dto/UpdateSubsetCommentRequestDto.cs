using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Subset.Dto;
/// <summary>
/// Comment has no [Required], so null, empty or whitespace passes validation, matching the
/// documented way to remove the comment.
/// </summary>
public record UpdateSubsetCommentRequestDto
{
    /// <summary>
    /// The unique identifier of the subset to update
    /// </summary>
    [Required]
    [JsonPropertyName("subsetId")]
    public Guid? SubsetId { get; set; }

    /// <summary>
    /// The new comment for the subset
    /// </summary>
    /// <remarks>
    /// Set to null or whitespace to remove the comment
    /// </remarks>
    [JsonPropertyName("comment")]
    public string? Comment { get; set; }
}
