/*
 * JSON response pairing log entries with the state of the log-composing job.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.FunctionalLogging.Enums;

namespace Brateria.Dossiers.Contracts.V1.FunctionalLogging.Dto;

public class GetLogsResponseDto
{
    [JsonPropertyName("logs")]
    [Required]
    public IEnumerable<LogResponseDto> Logs { get; set; }
    
    /// <summary>
    /// The JSON key composeLogJobState differs from the property name JobState.
    /// </summary>
    [JsonPropertyName("composeLogJobState")]
    [Required]
    public ComposeLogsJobState JobState { get; set; }
}
