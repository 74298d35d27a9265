/*
 * Request body for setting a dossier's deadline. Both values are nullable, so an omitted field
 * stays null and [Required] validation can reject it.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Dto;

public record UpdateDeadlineRequestDto
{
	[Required]
	[JsonPropertyName("dossierId")]
	public int? DossierId { get; set; }

	[Required]
	[JsonPropertyName("deadline")]
	public DateOnly? Deadline { get; set; }
}
