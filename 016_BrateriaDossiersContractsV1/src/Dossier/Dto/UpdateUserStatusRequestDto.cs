/*
 * Request body for setting a user status on a dossier, which is identified by its id and by the
 * status key.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Dto;

public record UpdateUserStatusRequestDto
{
	[Required]
	[JsonPropertyName("dossierId")]
	public int? DossierId { get; set; }
	
	[Required]
	[JsonPropertyName("userStatusKey")]
	public Guid? UserStatusKey { get; set; }
	
	/// <summary>
	/// The end date and the comment are optional and may be absent or null.
	/// </summary>
	[JsonPropertyName("userStatusEndDate")]
	public DateOnly? UserStatusEndDate { get; set; }
	
	[JsonPropertyName("comment")]
	public string? Comment { get; set; }
}
