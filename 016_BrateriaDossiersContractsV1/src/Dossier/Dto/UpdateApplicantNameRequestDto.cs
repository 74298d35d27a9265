/*
 * Request body for changing the applicant name on one dossier.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Dto;

public record UpdateApplicantNameRequestDto
{
	[Required]
	[JsonPropertyName("dossierId")]
	public int? DossierId { get; set; }

	/// <summary>
	/// Optional, so validation accepts a missing or null name, unlike the required dossier id.
	/// </summary>
	[JsonPropertyName("applicantName")]
	public string? ApplicantName { get; set; }
}
