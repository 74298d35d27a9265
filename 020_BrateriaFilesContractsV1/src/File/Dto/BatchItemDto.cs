using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Files.Contracts.V1.Document.Enums;

namespace Brateria.Files.Contracts.V1.File.Dto;

/// <summary>
/// Represents a single document entry to be uploaded as part of a batch upload operation.
/// </summary>
/// <remarks>
/// This DTO encapsulates all the information required to process and store a document, including its location metadata, identifying properties, and current state.
/// It is typically used in conjunction with a batch API endpoint to allow multiple documents to be submitted and processed efficiently in a single request.
/// Each property contributes to the context of how the document should be categorized, labeled, and tracked within the system.
/// </remarks>
public record BatchItemDto
{
    /// <summary>
    ///     Gets or sets the index of the item in its sequence or collection.
    ///     For example, it can represent the position in a batch or list where the item appears (e.g. 0, 1, 2, ...).
    ///     Useful for tracking order or preserving positional mapping between files and related data.
    /// </summary>
    /// <example>
    /// <code>
    /// 0
    /// </code>
    /// </example>
    [Required]
    [JsonPropertyName("index")]
    public int? Index { get; set; }

    /// <summary>
    ///     Gets or sets the unique identifier for the dossier document (i.e. the platform database document ID).
    ///     This value is typically assigned by the dossier management system and is required
    ///     for operations that reference or interact with an individual document within a dossier.
    /// </summary>
    /// <example>
    /// <code>
    /// 21342
    /// </code>
    /// </example>
    [Required]
    [JsonPropertyName("dossierDocumentId")]
    public int? DossierDocumentId { get; set; }

    /// <summary>
    ///     Gets or sets the full name of the file including its extension.
    ///     This is typically used to identify or reference the file in operations like upload, retrieval, or storage.
    /// </summary>
    /// <remarks>
    ///     Although the property is named <c>FileName</c>, it refers to the full file name with extension (e.g. <c>myfile.gif</c>, <c>document.pdf</c>).
    ///     Make sure to specify the appropriate extension based on the intended content type and handling logic.
    /// </remarks>
    /// <example>
    /// <code>
    /// myfile.gif
    /// </code>
    /// </example>
    [Required]
    [JsonPropertyName("fileName")]
    public string? FileName { get; set; }

    /// <summary>
    ///     Gets or sets the external globally unique identifier (GUID) of the file.
    ///     Typically assigned by an external system or integration.
    /// </summary>
    /// <example>
    /// Typical value might be <code>987e6543-e21c-43d3-a789-426614174000</code>
    /// </example>
    [Required]
    [JsonPropertyName("externalId")]
    public Guid? ExternalId { get; set; }
    
    /// <summary>
    ///     Gets or sets the current approval stage of the document.
    ///     This indicates how far along the document is in its publishing workflow
    ///     and controls whether it is visible to the public.
    /// </summary>
    [Required]
    [JsonPropertyName("documentState")]
    public DocumentState? DocumentState { get; set; } = null;

    /// <summary>
    ///     Gets or sets a value indicating whether the associated document has been marked for removal.
    /// </summary>
    /// <value>
    /// A <see langword="bool"/> value: <c>true</c> if the document is to be removed; otherwise, <c>false</c>.
    /// </value>
    [Required]
    [JsonPropertyName("isRemoved")]
    public bool? IsRemoved { get; set; } = null;
}
