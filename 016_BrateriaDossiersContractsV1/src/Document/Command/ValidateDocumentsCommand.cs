/*
 * A sealed MediatR request answered with a ValidateDocumentsResponseDto; its single required
 * payload travels under the JSON key documents.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Command;

public sealed record ValidateDocumentsCommand : IRequest<ValidateDocumentsResponseDto>
{
    [Required]
    [JsonPropertyName("documents")]
    public required ValidateDocumentsRequestDto Documents { get; set; }
}
