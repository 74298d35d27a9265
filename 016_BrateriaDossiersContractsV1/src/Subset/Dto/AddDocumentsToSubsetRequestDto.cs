/*
 * Request body for adding documents to a subset; nullable members let [Required] report a missing
 * subsetId or documentIds, though an empty list passes.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Subset.Dto;

public record AddDocumentsToSubsetRequestDto
{
    [Required]
    [JsonPropertyName("subsetId")]
    public Guid? SubsetId { get; set; }

    [Required]
    [JsonPropertyName("documentIds")]
    public IReadOnlyCollection<Guid>? DocumentIds { get; set; }
}
