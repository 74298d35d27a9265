/*
 * Read model of one search query: its id, dossier, query text, state and timestamps.
 */
using System.Text.Json.Serialization;
using Brateria.AskReply.Contracts.V1.SearchQuery.Enums;

namespace Brateria.AskReply.Contracts.V1.SearchQuery.Response;

public record GetSearchQueryResponseDto
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("dossierId")]
    public int DossierId { get; set; }

    [JsonPropertyName("query")]
    public string? Query { get; set; }

    [JsonPropertyName("state")]
    public SearchQueryState State { get; set; }

    [JsonPropertyName("createdOn")]
    public DateTime CreatedOn { get; set; }

    /// <summary>
    /// Nullable, unlike CreatedOn, so a query without a completion time carries null.
    /// </summary>
    [JsonPropertyName("completedOn")]
    public DateTime? CompletedOn { get; set; }
}
