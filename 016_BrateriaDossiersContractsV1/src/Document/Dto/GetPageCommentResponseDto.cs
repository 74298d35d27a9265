/*
 * Carries one page comment back to clients, adding the owning document's id and file name to the
 * comment's own fields.
 */
namespace Brateria.Dossiers.Contracts.V1.Document.Dto;
using System.Text.Json.Serialization;

public record GetPageCommentResponseDto 
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("timeStamp")]
    public DateTime TimeStamp { get; set; }

    [JsonPropertyName("commentText")]
    public string? CommentText { get; set; }

    [JsonPropertyName("pageNumber")]
    public int PageNumber { get; set; }

    [JsonPropertyName("documentId")]
    public Guid DocumentId { get; set; }

    /// <summary>
    /// Defaults to an empty string, so a payload without fileName gives "" rather than null.
    /// </summary>
    [JsonPropertyName("fileName")]
    public string FileName { get; set; } = "";

    [JsonPropertyName("creator")]
    public string? Creator { get; set; }
}
