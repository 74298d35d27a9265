/*
 * Body creating a search query on one dossier for one user, with optional JSON data and three
 * optional action lists: one for the start, one for each completed batch, and one for completion.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.AskReply.Contracts.V1.SearchQuery.Dto;

namespace Brateria.AskReply.Contracts.V1.SearchQuery.Request;

/// <summary>
/// The actions are optional per phase; JsonData left null is stored as an empty JSON object.
/// </summary>
public record CreateSearchQueryRequestDto
{
    /// <summary>
    /// null! only quiets nullability warnings; [Required] still rejects a missing or empty query.
    /// </summary>
    [Required]
    [JsonPropertyName("query")]
    public string Query { get; set; } = null!;

    /// <summary>
    /// Value types such as this and UserId never fail [Required]: omitted, they bind as 0 or
    /// Guid.Empty.
    /// </summary>
    [Required]
    [JsonPropertyName("dossierId")]
    public int DossierId { get; set; }

    [Required]
    [JsonPropertyName("userId")]
    public Guid UserId { get; set; }

    [JsonPropertyName("jsonData")]
    public string? JsonData { get; set; }

    [JsonPropertyName("onStartActions")]
    public IEnumerable<ActionPayloadDto>? OnStartActions { get; set; }

    [JsonPropertyName("onBatchCompletedActions")]
    public IEnumerable<ActionPayloadDto>? OnBatchCompletedActions { get; set; }

    [JsonPropertyName("onCompletionActions")]
    public IEnumerable<ActionPayloadDto>? OnCompletionActions { get; set; }
}
