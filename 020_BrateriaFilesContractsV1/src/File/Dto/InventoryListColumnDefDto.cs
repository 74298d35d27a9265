using Brateria.Files.Contracts.V1.Document.Enums;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Files.Contracts.V1.File.Dto;

/// <summary>
/// Column definition for inventory list export — maps a known InventoryListField to a header name.
/// </summary>
public record InventoryListColumnDefDto
{
    /// <summary>
    /// The known field to include as a column.
    /// </summary>
    [Required]
    [JsonPropertyName("propertyName")]
    public InventoryListField PropertyName { get; init; }

    /// <summary>
    /// The header name as it should appear in the exported file.
    /// </summary>
    [Required]
    [JsonPropertyName("headerName")]
    public string HeaderName { get; init; } = null!;
}
