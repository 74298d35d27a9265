/*
 * MediatR request that wraps a batch of documents to mark as removed and is answered by a
 * MarkDocumentsRemovedResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Command;

public sealed record MarkDocumentsRemovedCommand : IRequest<MarkDocumentsRemovedResponseDto>
{
    /// <summary>
    /// The default! initializer only silences nullable warnings, so a missing "documents" payload
    /// is caught by Required validation.
    /// </summary>
    [Required]
    [JsonPropertyName("documents")]
    public MarkDocumentsRemovedRequestDto Documents { get; set; } = default!;
}
