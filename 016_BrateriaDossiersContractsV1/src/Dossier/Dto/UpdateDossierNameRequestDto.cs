/*
 * Request body for renaming a dossier.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Dto;

public record UpdateDossierNameRequestDto
{
	[Required]
	[JsonPropertyName("dossierId")]
	public int? DossierId { get; set; }

	/// <summary>
	/// By default, [Required] on a string rejects null, empty and whitespace-only names.
	/// </summary>
	[Required]
	[JsonPropertyName("dossierName")]
	public string? DossierName { get; set; }
}
