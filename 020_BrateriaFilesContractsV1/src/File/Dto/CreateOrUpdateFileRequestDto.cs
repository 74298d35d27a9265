/*
 * Carries a dossier id, an external file id and an uploaded file for a create-or-update request,
 * all marked required.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Files.Contracts.V1.File.Dto;

public record CreateOrUpdateFileRequestDto
{
    /// <summary>
    /// The nullable type lets Required reject a missing value, since a non-nullable int would
    /// default to zero and pass validation.
    /// </summary>
    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }

    [Required]
    [JsonPropertyName("fileExternalId")]
    public Guid? FileExternalId { get; set; }

    [Required]
    [JsonPropertyName("formFile")]
    public IFormFile? FormFile { get; set; }
}
