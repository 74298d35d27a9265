/*
 * Carries the same "requestData" payload as the recover-and-process request, but as a MediatR
 * request that returns no value.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Command;

public record RecoverFaultyDocumentsCommand : IRequest
{
    [Required]
    [JsonPropertyName("requestData")]
    public RecoverFaultyDocumentsRequestDto RequestData { get; set; } = default!;
}
