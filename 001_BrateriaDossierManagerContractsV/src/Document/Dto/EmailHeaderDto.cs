/*
 * Email header values attached to a document that arrived by email. MessageId is the only required
 * field.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.Document.Dto;

public class EmailHeaderDto
{
    [JsonPropertyName("inReplyTo")]
    public string? InReplyTo { get; set; }
    [JsonPropertyName("threadIndex")]
    public string? ThreadIndex { get; set; }
    [JsonPropertyName("from")]
    public string? From { get; set; }
    [JsonPropertyName("subject")]
    public string? Subject { get; set; }
    /// <summary>
    /// [Required] on a string rejects null and, by default, empty or whitespace-only text.
    /// </summary>
    [Required]
    [JsonPropertyName("messageId")]
    public string MessageId { get; set; }
    [JsonPropertyName("cc")]
    public string? CC { get; set; }
    [JsonPropertyName("to")]
    public string? To { get; set; }
    /// <summary>
    /// The key TimeStamp is capitalised, unlike the camelCase keys above, and System.Text.Json
    /// matches names case-sensitively by default.
    /// </summary>
    [JsonPropertyName("TimeStamp")]
    public DateTime? TimeStamp { get; set; }
}
