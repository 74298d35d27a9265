using Brateria.Dossiers.Contracts.V1.Inventory.Enums;

using System.Text.Json.Serialization;

using System.ComponentModel.DataAnnotations;

namespace Brateria.Dossiers.Contracts.V1.Inventory.Dto;

/// <summary>
/// Record equality compares PropertyName and HeaderName by value. [Required] on HeaderName rejects
/// null, empty or whitespace text during validation.
/// </summary>
public record InventoryListColumnDefDto {
    /// <summary>
    ///     Gets or sets a reference to the response field.
    /// </summary>
    [Required]
    [JsonPropertyName("propertyName")]
    public required InventoryListField PropertyName { get; init; }

    /// <summary>
    ///     Gets or sets the display header that is shown as the column title.
    /// </summary>
    [Required]
    [JsonPropertyName("headerName")]
    public string HeaderName { get; set; } = null!;
}
