/*
 * A MediatR request that wraps a RecoverFaultyDocumentsRequestDto, read from the JSON property
 * "requestData", and expects a ValidateDocumentsResponseDto back.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Command;

public record RecoverAndProcessFaultyDocumentsCommand : IRequest<ValidateDocumentsResponseDto>
{
    [Required]
    [JsonPropertyName("requestData")]
    public RecoverFaultyDocumentsRequestDto RequestData { get; set; } = default!;
}
