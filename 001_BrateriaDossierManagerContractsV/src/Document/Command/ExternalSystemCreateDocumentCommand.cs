using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.DossierManager.Contracts.V1.Document.Dto;

namespace Brateria.DossierManager.Contracts.V1.Document.Command;

/// <summary>
/// Command model for create a document.
/// </summary>
public record ExternalSystemCreateDocumentCommand
{
    /// <summary>
    /// Source document request model
    /// </summary>
    [Required]
    [JsonPropertyName("document")]
    public required ExternalSystemCreateDocumentRequestDto Document { get; init; }
}
