/*
 * Declared as a class rather than a record, so instances compare by reference. Its
 * "documentMetadata" payload is answered with an UpdateDocumentMetadataResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Command;

public class UpdateDocumentMetadataCommand : IRequest<UpdateDocumentMetadataResponseDto>
{
    [Required]
    [JsonPropertyName("documentMetadata")]
    public UpdateDocumentMetadataRequestDto DocumentMetadata { get; set; } = default!;
}
