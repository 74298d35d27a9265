/*
 * JSON shape of one log entry: a timestamp and its message text.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.FunctionalLogging.Dto;

public class LogResponseDto
{
    /// <summary>
    /// Serialized under the key timeStamp.
    /// </summary>
    [JsonPropertyName("timeStamp")]
    [Required]
    public DateTime TimeStamp { get; set; }

    [JsonPropertyName("message")]
    [Required]
    public string Message { get; set; }
}
