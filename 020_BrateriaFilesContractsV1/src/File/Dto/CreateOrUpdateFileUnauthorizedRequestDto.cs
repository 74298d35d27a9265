/*
 * Carries the dossier, external file id, uploaded form file and tenant id needed to create or
 * replace a file.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http;

namespace Brateria.Files.Contracts.V1.File.Dto;

public record CreateOrUpdateFileUnauthorizedRequestDto
{
    /// <summary>
    /// Nullable with Required, so an absent value fails model validation instead of binding as
    /// zero.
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

    [Required]
    [JsonPropertyName("externalTenantId")]
    public Guid? ExternalTenantId { get; set; }
};
