/*
 * Recursive, JSON-serializable tree node pairing a document's file name and original file name
 * with a deduplication-removal flag and its child nodes.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record DocumentOriginalHierarchyResponseDto
{
    [JsonPropertyName("fileName")]
    public string? FileName { get; set; }

    [JsonPropertyName("originalFileName")]
    public string? OriginalFileName { get; set; }
    
    [JsonPropertyName("isRemovedWithDeduplication")]
    public bool IsRemovedWithDeduplication { get; set; }
    
    [JsonPropertyName("children")]
    public IReadOnlyCollection<DocumentOriginalHierarchyResponseDto> Children { get; set; } = [];
}
