/*
 * Holds the system file type, the external tenant id and the uploaded form file needed to create a
 * system file.
 */
using Microsoft.AspNetCore.Http;
using Brateria.Settings.Contracts.V1.SystemFile.Enums;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.Settings.Dto;

public record CreateSystemFileRequestDto
{
    /// <summary>
    /// The nullable types let [Required] reject a missing value instead of accepting the type's
    /// default.
    /// </summary>
    [Required]
    [JsonPropertyName("systemFileType")]
    public SystemFileType? SystemFileType { get; set; }

    [Required]
    [JsonPropertyName("externalTenantId")]
    public Guid? ExternalTenantId { get; set; }

    [Required]
    [JsonPropertyName("formFile")]
    public IFormFile? FormFile { get; set; }
}
