using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Text.Json.Serialization;

namespace Brateria.Files.Contracts.V1.SystemFile.Dto;

/// <summary>
/// Id, ContentType and Extension carry the C# required modifier, so every object initializer must
/// set them; FileContent has no such modifier and may be left null.
/// </summary>
public class GetSystemFileResponseDto
{
    /// <summary>
    /// The system file GUID.
    /// </summary>
    [Required]
    [JsonPropertyName("id")]
    public required Guid Id { get; set; }

    /// <summary>
    /// The (original) file content-type.
    /// </summary>
    [Required]
    [JsonPropertyName("contentType")]
    public required string ContentType { get; set; }

    /// <summary>
    /// The (original) file extension.
    /// </summary>
    [Required]
    [JsonPropertyName("extension")]
    public required string Extension { get; set; }

    /// <summary>
    /// The (original) file content.
    /// </summary>
    [Required]
    [JsonPropertyName("formContent")]
    public Stream? FileContent { get; set; }
}
