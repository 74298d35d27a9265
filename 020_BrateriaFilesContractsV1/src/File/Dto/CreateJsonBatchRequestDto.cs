/*
 * Defines the request for building a dossier's JSON batch under a folder root, holding its items
 * as an ordered list rather than a Guid-keyed map.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Files.Contracts.V1.File.Dto;

public record CreateJsonBatchRequestDto
{
    /// <summary>
    /// Nullable, so an absent dossierId fails Required instead of becoming 0.
    /// </summary>
    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }

    [Required]
    [JsonPropertyName("fileFolderName")]
    public string FileFolderName { get; set; }

    [Required]
    [JsonPropertyName("folderRoot")]
    public string  FolderRoot { get; set; }

    [Required]
    [JsonPropertyName("batchItems")]
    public List<JsonItemDto> BatchItems { get; set; }

    [JsonPropertyName("virtualTenantId")]
    public Guid? VirtualTenantId { get; set; }
}
