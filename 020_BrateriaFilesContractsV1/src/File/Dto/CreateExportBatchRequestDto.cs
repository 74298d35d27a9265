/*
 * Defines the mutable request for building a dossier export batch: target folder, Guid-keyed
 * items, and file-name settings typed by the dossiers contract.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Dto;

namespace Brateria.Files.Contracts.V1.File.Dto;

public record CreateExportBatchRequestDto
{
    /// <summary>
    /// Being nullable, a missing dossierId fails Required validation rather than defaulting to 0.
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

    /// <summary>
    /// JSON object keys must parse as Guids; an empty dictionary still passes Required, which only
    /// rejects null.
    /// </summary>
    [Required]
    [JsonPropertyName("batchItems")]
    public Dictionary<Guid, BatchItemDto> BatchItems { get; set; }

    [Required]
    [JsonPropertyName("exportFileNameSetting")]
    public GetExportFileNameSettingResponseDto ExportFileNameSetting { get; set; }

    [JsonPropertyName("virtualTenantId")]
    public Guid? VirtualTenantId { get; set; }
}
