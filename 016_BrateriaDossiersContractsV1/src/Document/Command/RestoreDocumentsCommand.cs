/*
 * A sealed MediatR request that carries a RestoreDocumentsRequestDto under the JSON name
 * "documents" and is answered with a RestoreDocumentsResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Command;

public sealed record RestoreDocumentsCommand : IRequest<RestoreDocumentsResponseDto>
{
    [Required]
    [JsonPropertyName("documents")]
    public RestoreDocumentsRequestDto Documents { get; set; } = default!;
}
