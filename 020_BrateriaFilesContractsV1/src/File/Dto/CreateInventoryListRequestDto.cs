/*
 * Defines the request for writing a dossier's inventory list under a folder root, with an optional
 * string-keyed column map.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Files.Contracts.V1.File.Dto;

public record CreateInventoryListRequestDto
{
    [Required]
    [JsonPropertyName("folderRoot")]
    public string FolderRoot { get; set; }

    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }

    [JsonPropertyName("columnMap")]
    public Dictionary<string, InventoryListColumnDefDto> ColumnMap { get; set; }

    /// <summary>
    /// An empty sequence passes Required; only a null one is rejected.
    /// </summary>
    [Required]
    [JsonPropertyName("inventory")]
    public IEnumerable<InventoryItemDto> Inventory { get; set; }

    [JsonPropertyName("virtualTenantId")]
    public Guid? VirtualTenantId { get; set; }
}
