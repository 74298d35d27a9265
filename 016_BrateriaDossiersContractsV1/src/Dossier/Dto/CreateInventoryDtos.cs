/*
 * Request and response shapes for building an inventory of a dossier's documents, serialized by
 * System.Text.Json under the given JSON names; the request chooses which file kinds and page
 * numbering to include and how to sort, and the response returns the items with a tenant id.
 */
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Dto;

public record CreateInventoryRequestDto
{
    /// <summary>
    /// The flags are nullable so that [Required] rejects a request that omits them instead of
    /// reading them as false.
    /// </summary>
    [Required]
    [JsonPropertyName("includeInventoryList")]
    public bool? IncludeInventoryList { get; set; }

    [Required]
    [JsonPropertyName("includeOriginalFiles")]
    public bool? IncludeOriginalFiles { get; set; }

    [Required]
    [JsonPropertyName("includeIntermediateFiles")]
    public bool? IncludeIntermediateFiles { get; set; }

    [Required]
    [JsonPropertyName("includeAnonymizedFiles")]
    public bool? IncludeAnonymizedFiles { get; set; }

    [JsonPropertyName("selectedDocuments")]
    public IEnumerable<Guid>? SelectedDocuments { get; set; }

    [Required]
    [JsonPropertyName("dossierId")]
    public int DossierId { get; set; }

    [JsonPropertyName("orderByFieldName")]
    public string? OrderByFieldName { get; set; }

    /// <summary>
    /// Non-nullable with a true default, so a request that omits sortAscending sorts ascending.
    /// </summary>
    [Required]
    [JsonPropertyName("sortAscending")]
    public bool SortAscending { get; set; } = true;

    [Required]
    [JsonPropertyName("addPageNumbers")]
    public bool? IncludePageNumbers { get; set; }

    [JsonPropertyName("virtualTenantId")]
    public Guid? VirtualTenantId { get; set; }
}

public sealed record CreateInventoryResponseDto
{
    [Required]
    [JsonPropertyName("inventory")]
    public IEnumerable<InventoryItemDto> Inventory { get; set; }

    [Required]
    [JsonPropertyName("tenantId")]
    public Guid? TenantId { get; set; }
};
