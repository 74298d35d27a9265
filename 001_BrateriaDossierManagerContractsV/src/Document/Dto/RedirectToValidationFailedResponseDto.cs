/*
 * Response listing the IDs of deleted processes, serialized under deletedProcessIds.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.Document.Dto;

/// <summary>
/// The list starts null despite [Required]; null! only silences nullable warnings.
/// </summary>
public record RedirectToValidationFailedResponseDto
{
    /// <summary>
    /// The list of deleted processIDs. 
    /// </summary>
    [Required]
    [JsonPropertyName("deletedProcessIds")]
    public List<int> DeletedProcessIds { get; set; } = null!;
}
