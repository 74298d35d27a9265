/*
 * JSON response holding one non-nullable Guid that is serialized under the key
 * externalReferenceId.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.File.Dto;

public record GetFileIdResponseDto
{
    [JsonPropertyName("externalReferenceId")]
    [Required]
    public Guid ExternalReferenceId { get; set; } = Guid.Empty;
}
