/*
 * Describes a request to move a document to a new state, with DocumentId and State as the only
 * [Required] members. Both are nullable, so validation can reject a body that leaves either out.
 * All remaining values are optional, init-only and bound to camelCase JSON names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.Document.Enums;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

/// <summary>
/// UpdateDocumentState
/// </summary>
public record UpdateDocumentStateRequestDto
{
    [Required]
    [JsonPropertyName("documentId")]
    public Guid? DocumentId { get; init; }

    [JsonPropertyName("documentTags")]
    public string? DocumentTags { get; init; }

    [Required]
    [JsonPropertyName("state")]
    public DocumentState? State { get; init; }

    [JsonPropertyName("comment")]
    public string? Comment { get; init; }

    [JsonPropertyName("fileName")]
    public string? FileName { get; init; }

    [JsonPropertyName("systemNote")]
    public string? SystemNote { get; init; }

    /// <summary>
    /// With no initializer, PageComments is null whenever the key is absent.
    /// </summary>
    [JsonPropertyName("pageComments")]
    public PageCommentDto[]? PageComments { get; init; }

    [JsonPropertyName("activityTypes")]
    public IEnumerable<DocumentActivityType>? ActivityTypes { get; init; }
    
    /// <summary>
    /// Username of the person performing the action.
    /// </summary>
    [JsonPropertyName("username")]
    public string? Username { get; init; }
}
