using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Subset.Dto;
/// <summary>
/// [Required] rejects only a null DocumentIds. An empty collection passes, and duplicate ids are
/// not rejected here.
/// </summary>
public record RemoveDocumentsFromSubsetRequestDto
{
    /// <summary>
    /// The subset identifier
    /// </summary>
    [Required]
    [JsonPropertyName("subsetId")]
    public Guid? SubsetId { get; set; }

    /// <summary>
    /// The document ids to remove from the subset
    /// </summary>
    [Required]
    [JsonPropertyName("documentIds")]
    public IReadOnlyCollection<Guid>? DocumentIds { get; set; }
}
