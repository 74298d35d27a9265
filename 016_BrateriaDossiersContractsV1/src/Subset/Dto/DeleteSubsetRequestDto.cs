using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Subset.Dto;
/// <summary>
/// The wire name is "subset", not "id" or "subsetId". Renaming it breaks existing clients.
/// </summary>
public record DeleteSubsetRequestDto
{
    /// <summary>
    /// The unique identifier of the subset to be deleted
    /// </summary>
    [Required]
    [JsonPropertyName("subset")]
    public Guid? Id { get; set; }
}
