using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.DossierManager.Contracts.V1.Document.Dto;

namespace Brateria.DossierManager.Contracts.V1.Document.Command;

/// <summary>
/// Command model to rehash documents.
/// </summary>
public record ReHashDocumentsCommand : IRequest
{
    /// <summary>
    /// Data transfer object
    /// </summary>
    [Required]
    [JsonPropertyName("dossierId")]
    public required ReHashDocumentsRequestDto DossierId { get; set; }
}
