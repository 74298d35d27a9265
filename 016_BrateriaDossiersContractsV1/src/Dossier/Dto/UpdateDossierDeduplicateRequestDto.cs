/*
 * Request body for turning deduplication on or off for one dossier within a virtual tenant.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Dto;

public record UpdateDossierDeduplicateRequestDto
{
	/// <summary>
	/// The type is non-nullable, so an omitted value deserializes as false.
	/// </summary>
	[Required]
	[JsonPropertyName("deduplicate")]
	public bool Deduplicate { get; set; }
	
	[Required]
	[JsonPropertyName("virtualTenantId")]
	public Guid? VirtualTenantId { get; set; }
	
	[Required]
	[JsonPropertyName("dossierId")]
	public int? DossierId { get; set; }
}
