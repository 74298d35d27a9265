/*
 * Pages the monitor list: Documents holds the current slice, and Total and PageAmount hold the
 * counts.
 */
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public class MonitorDocumentsResult
{
    /// <summary>
    /// Nullable, so a missing documents key gives null rather than an empty list.
    /// </summary>
    [JsonPropertyName("documents")]
    public IEnumerable<MonitorDocumentResponseDto>? Documents { get; set; }

    [JsonPropertyName("total")]
    public int Total { get; set; }

    [JsonPropertyName("pageAmount")]
    public int PageAmount { get; set; }
}
