/*
 * Pairs a Guid with an uploaded form file; both are nullable, so a missing value stays null and
 * Required marks it invalid.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http;

namespace Brateria.Files.Contracts.V1.SystemFile.Dto;

public record CreateSystemFileRequestDto
{
    [Required]
    [JsonPropertyName("fileExternalId")]
    public Guid? FileExternalId { get; set; }

    [Required]
    [JsonPropertyName("formFile")]
    public IFormFile? FormFile { get; set; }
}
