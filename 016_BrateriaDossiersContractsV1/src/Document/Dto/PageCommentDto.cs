/*
 * Carries one comment on a page, with its id, text, time, page number and optional creator.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record PageCommentDto
{
    [Required]
    [JsonPropertyName("commentId")]
    public Guid CommentId { get; set; }

    /// <summary>
    /// [Required] rejects an empty string by default, so this "" default fails validation just as
    /// null would.
    /// </summary>
    [Required]
    [JsonPropertyName("commentText")]
    public string? CommentText { get; set; } = "";

    /// <summary>
    /// TimeStamp and PageNumber are nullable, so a missing value stays null for [Required] to catch
    /// instead of becoming a default value.
    /// </summary>
    [Required]
    [JsonPropertyName("timeStamp")]
    public DateTime? TimeStamp { get; set; }

    [Required]
    [JsonPropertyName("pageNumber")]
    public int? PageNumber { get; set; }

    [JsonPropertyName("creator")]
    public string? Creator { get; set; }

}
