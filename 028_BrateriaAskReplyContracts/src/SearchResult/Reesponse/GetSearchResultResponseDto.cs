/*
 * Read model of one stored search result: its own id plus the dossier document and elastic
 * document ids it holds.
 */
using System.Text.Json.Serialization;

namespace Brateria.AskReply.Contracts.V1.SearchResult.Reesponse;

public record GetSearchResultResponseDto
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("dossierDocumentId")]
    public Guid DossierDocumentId { get; set; }

    [JsonPropertyName("elasticDocumentId")]
    public Guid ElasticDocumentId { get; set; }
}
