/*
 * Sealed MediatR request wrapping one required child-document DTO under the JSON key document; its
 * handler returns a CreateChildDocumentResponseDto.
 */
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;
using MediatR;
using Brateria.DossierManager.Contracts.V1.Document.Dto;

namespace Brateria.DossierManager.Contracts.V1.Document.Command;

/// <summary>
/// Document starts null; [Required] flags that only where DataAnnotations validation runs.
/// </summary>
public sealed record CreateChildDocumentCommand : IRequest<CreateChildDocumentResponseDto>
{
    /// <summary>
    /// Document's basic data Dto.
    /// </summary>
    [Required]
    [JsonPropertyName("document")]
    public CreateChildDocumentRequestDto Document { get; set; }
}
