/*
 * Request body that sets the removal flag for a dossier in a virtual tenant, with both ids
 * required.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Dto;

public class MarkAsRemovedRequestDto
{
    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; } = null!;
    
    [Required]
    [JsonPropertyName("virtualTenantId")]
    public Guid? VirtualTenantId { get; set; } = null!;
    
    [Required]
    [JsonPropertyName("isRemoved")]
    public bool IsRemoved { get; set; } = false!;
}
