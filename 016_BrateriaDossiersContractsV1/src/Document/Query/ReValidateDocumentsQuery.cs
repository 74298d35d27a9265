/*
 * MediatR request wrapping the documents to revalidate under the JSON field documents; [Required]
 * rejects a missing or null value.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using MediatR;

namespace Brateria.Dossiers.Contracts.V1.Document.Query;

public record ReValidateDocumentsQuery : IRequest<ReValidateDocumentsResponseDto>
{
    [Required]
    [JsonPropertyName("documents")]
    public ReValidateDocumentsRequestDto? Documents { get; set; }
}
