/*
 * Request to delete several documents, identified by their GUIDs, from one dossier.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public class DeleteDocumentsRequestDto
{
    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }
    
    /// <summary>
    /// The null! default leaves the list null when it is omitted, so [Required] rejects the
    /// request.
    /// </summary>
    [Required]
    [JsonPropertyName("documentIds")]
    public IEnumerable<Guid> DocumentIds { get; set; } = null!;
    
    /// <summary>
    /// Defaults to true when the request leaves it out. Without JsonPropertyName, its JSON name
    /// follows the serializer policy.
    /// </summary>
    public bool OnlyRemoved { get; set; } = true;
}
