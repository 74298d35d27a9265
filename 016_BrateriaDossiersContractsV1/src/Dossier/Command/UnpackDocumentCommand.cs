/*
 * MediatR command wrapping the unpack request under the document field. The null! only silences
 * the compiler, so [Required] validation rejects a missing value.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using MediatR;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Command;

public record UnpackDocumentCommand : IRequest<UnpackDocumentResponseDto>
{
    [Required]
    [JsonPropertyName("document")]
    public UnpackDocumentRequestDto Document { get; set; } = null!;
}
