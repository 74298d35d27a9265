using MediatR;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.File.Command;

/// <summary>
/// Represents a command to delete all files associated with a document
/// specified by DocumentId.
/// </summary>
public record DeleteAllFilesByDocumentIdCommand : IRequest
{
    /// <summary>
    /// An absent "documentId" deserializes to Guid.Empty, because Guid is a value type and never
    /// null.
    /// </summary>
    [Required, JsonPropertyName("documentId")]
    public Guid DocumentId { get; set; }
}
